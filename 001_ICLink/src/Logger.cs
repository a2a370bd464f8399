/*
 * Keeps one shared, append-mode writer behind a lock. init opens or reopens the writer, write
 * formats each line, and close releases it. LogWriter<T> only adds typeof(T).Name as the class. An
 * error line puts its code in parentheses: code -2 with "access denied" becomes "(-2) access
 * denied".
 */
using System;
using System.IO;

namespace IC_Link
{
	/// <summary>
	/// Appends timestamped lines to "folder\appName.log". Calls before init or after close do
	/// nothing.
	/// </summary>
	public static class Logger
	{
		private static readonly object syncRoot_ = new object();
		private static StreamWriter writer_ = null;
		/// <summary>
		/// Only write reads this flag. Turning it off keeps the file open but drops lines until it
		/// is turned on again.
		/// </summary>
		private static bool enabled_ = true;

		public static void init( string appName , string folder )
		{
			lock( syncRoot_ ) {
				// A second init closes the earlier file, so later lines go to the new folder and
				// name.
				if( writer_ != null )
					writer_.Close();
				// true means append, so an existing log keeps its earlier lines. AutoFlush puts
				// each line on disk as soon as it is written.
				writer_ = new StreamWriter( Path.Combine( folder , appName + ".log" ) , true );
				writer_.AutoFlush = true;
			}
		}

		/// <summary>
		/// Non-zero turns writing on, zero turns it off.
		/// </summary>
		public static void enable( int enabled )
		{
			enabled_ = enabled != 0;
		}

		public static void close()
		{
			lock( syncRoot_ ) {
				if( writer_ != null ) {
					writer_.Close();
					writer_ = null;
				}
			}
		}

		public static void log_info( string message , string className , string method )
		{
			write( "INFO" , message , className , method );
		}

		public static void log_trace( string message , string className , string method )
		{
			write( "TRACE" , message , className , method );
		}

		public static void log_error( string message , int code , string className , string method )
		{
			write( "ERROR" , string.Format( "({0}) {1}" , code , message ) , className , method );
		}

		private static void write( string level , string message , string className , string method )
		{
			lock( syncRoot_ ) {
				if( writer_ == null || !enabled_ )
					return;
				// Each line is local time to the millisecond, then [LEVEL], then Class.method, a
				// colon and the message.
				writer_.WriteLine( "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}.{3}: {4}" , DateTime.Now , level , className , method , message );
			}
		}
	}

	/// <summary>
	/// Logs under the name of the class T.
	/// </summary>
	public static class LogWriter<T>
	{
		public static void log_info( string message , string method )
		{
			Logger.log_info( message , typeof( T ).Name , method );
		}

		public static void log_trace( string message , string method )
		{
			Logger.log_trace( message , typeof( T ).Name , method );
		}

		public static void log_error( string message , int code , string method )
		{
			Logger.log_error( message , code , typeof( T ).Name , method );
		}
	}
}
