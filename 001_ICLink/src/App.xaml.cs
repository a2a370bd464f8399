using System;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Windows.Markup;
using System.ComponentModel;
using System.Threading;
using System.Media;

using IC_Link.Control;
using System.Windows.Interop;
using IC_Link.Properties;

namespace IC_Link
{
	/// <summary>
	/// wifi worker
	/// </summary>
	public class WifiWorker : ADBWorker
	{
		private Thread thread_ = null;
		private AutoResetEvent waitHandle_ = null;
		private bool isForceQuit_ = false;
		private string ssid_ = string.Empty;
		private string profilePath_ = string.Empty;
		/// <summary>
		/// Shared limit of 1 minute 30 seconds, used both for retrying the connect call and for
		/// waiting on the checking thread.
		/// </summary>
		private TimeSpan span_ = new TimeSpan( 0, 1, 30 );

		/// <summary>
		/// constructor
		/// </summary>
		public WifiWorker()
			: base()
		{
			waitHandle_ = new AutoResetEvent( false );
		}

		/// <summary>
		/// destructor
		/// </summary>
		~WifiWorker()
		{
			if( waitHandle_ != null ) {
				waitHandle_.Close();
				waitHandle_ = null;
			}
		}

		/// <summary>
		/// run on background
		/// </summary>
		protected override void OnDoWork( DoWorkEventArgs args )
		{
			// The argument must be an object array of exactly five entries, in the order ssid,
			// security key, dhcp, ip, mask; anything else returns with no Result set.
			object[] argArray = (object[])( args.Argument );
			if( argArray == null || argArray.Length != 5 )
				return;

			string ssid = (string)( argArray[0] );
			string strSecurityKey = (string)( argArray[1] );
			string strDhcp = (string)( argArray[2] );
			string strIP = (string)( argArray[3] );
			string strMask = (string)( argArray[4] );

			bool bRet = false;

			DateTime start = DateTime.Now;

			try
			{
				// Retries the connect call once a second until it succeeds or span_ has passed
				// since start, in which case Result is false.
				while( !WifiHelper.connect_by_no_encryption( ssid , strSecurityKey , strDhcp , strIP , strMask ) ) {
					Thread.Sleep( 1000 );

					if( DateTime.Now > start.Add( span_ ) ) {
						args.Result = bRet;
						return;
					}
				}

				//checking ssida avaliable		
				ssid_ = ssid;
				// Cleared before the thread starts so its loops run; set again after the wait so a
				// thread still polling stops at its next check.
				isForceQuit_ = false;
				thread_ = new Thread( thread_action ) { IsBackground = true };
				thread_.Start();
				// True only if thread_action signalled before span_ ran out; on timeout the thread
				// is told to quit but is not joined.
				bRet = waitHandle_.WaitOne( span_ );
				isForceQuit_ = true;
			}
			catch( Exception e )
			{
				throw e;
			}

			args.Result = bRet;
		}

		/// <summary>
		/// thread action
		/// </summary>
		private void thread_action()
		{
			AutoResetEvent tempWaitHandle = new AutoResetEvent( false );
			bool bRet = false;

			LogWriter<WifiWorker>.log_trace( "Begin to check network status" , "thread_action" );

			Stopwatch watch = new Stopwatch();

			watch.Start();

			while( bRet == false &&
					isForceQuit_ == false ) {

				// Used only as a one second sleep, since nothing ever sets this handle.
				tempWaitHandle.WaitOne( 1000 );

				bRet = WifiHelper.check_connected_with_specific_ssid( this.ssid_ );
			}

			// When told to quit, the gateway step is skipped and waitHandle_ is never set.
			if( isForceQuit_ == false ) {
				watch.Stop();
				LogWriter<WifiWorker>.log_trace( string.Format( "Total Time on finding ssid On Interface  : {0}" , watch.Elapsed.ToString() ) , "thread_action" );

				watch.Reset();
				watch.Start();
				string ipAddrGateWay = string.Empty;
				//NODE : 이곳에서부터는 wifi에 필요한 처리에 대한 부분이 이루어진다.

				string phsicalAddress = WifiHelper.get_mac_address_for_specific_connected_ssid( ssid_ );

				// Polls once a second until the gateway address for the adapter with this physical
				// address starts with 192.168.43, or until told to quit.
				while( isForceQuit_ == false ) {
					tempWaitHandle.WaitOne( 1000 );

					WifiHelper.get_gate_way_ip( phsicalAddress , ref ipAddrGateWay );

					if( ipAddrGateWay.StartsWith( "192.168.43" ) ) {
						break;
					};
				}

				watch.Stop();

				LogWriter<WifiWorker>.log_trace( string.Format( "Total Time on getting ip :{0} : {1}" , ipAddrGateWay , watch.Elapsed.ToString() ) , "thread_action" );

				// Set only when the gateway was found: a loop ended by the quit flag leaves no signal
				// for the next attempt. The finalizer may already have closed and cleared the handle.
				if( isForceQuit_ == false && waitHandle_ != null )
					waitHandle_.Set();
			}

			if( tempWaitHandle != null ) {
				tempWaitHandle.Close();
				tempWaitHandle = null;
			}
		}
	}

	/// <summary>
	/// adb worker
	/// </summary>
	public class ADBWorker2 : ADBWorker
	{
		/// <summary>
		/// constructor
		/// </summary>
		public ADBWorker2()
			: base()
		{
		}

		/// <summary>
		/// run on background
		/// </summary>
		protected override void OnDoWork( DoWorkEventArgs args )
		{
			string[] param = (string[])args.Argument;

			// Any shell left from an earlier run is killed first; errors from a process that
			// already exited are ignored.
			if( process_ != null ) {
				try
				{
					process_.Kill();
					process_.Close();
					process_ = null;
				}
				catch( Exception ) { }
			}
			process_ = new Process();

			process_.StartInfo.FileName = "cmd.exe";
			process_.StartInfo.UseShellExecute = false;
			process_.StartInfo.RedirectStandardInput = true;
			process_.StartInfo.RedirectStandardOutput = true;
			process_.StartInfo.RedirectStandardError = true;
			process_.StartInfo.CreateNoWindow = true;

			StringBuilder output = new StringBuilder();

			AutoResetEvent outputWaitHandle = new AutoResetEvent( false );
			AutoResetEvent errorWaitHandle = new AutoResetEvent( false );

			// A null Data marks the end of the stream; all other lines are appended to one shared
			// buffer.
			Action<object, DataReceivedEventArgs> outputHandler = ( object x, DataReceivedEventArgs e ) =>
			{
				if( e.Data == null ) {
					try
					{
						if( outputWaitHandle != null )
							outputWaitHandle.Set();
					}
					catch { }
				}
				else
					output.AppendLine( e.Data );
			};

			// Error lines go to the same buffer as output, so the result mixes both streams in
			// arrival order.
			Action<object, DataReceivedEventArgs> errorHandler = ( object sender, DataReceivedEventArgs e ) =>
			{
				if( e.Data == null ) {
					try
					{
						if( errorWaitHandle != null )
							errorWaitHandle.Set();
					}
					catch { }
				}
				else
					output.AppendLine( e.Data );
			};

			DataReceivedEventHandler outputHandlerInstance = new DataReceivedEventHandler( outputHandler );
			DataReceivedEventHandler errorHandlerInstance = new DataReceivedEventHandler( errorHandler );

			process_.OutputDataReceived += outputHandlerInstance;
			process_.ErrorDataReceived += errorHandlerInstance;

			try
			{
				process_.Start();
				process_.StandardInput.AutoFlush = true;

				if( param != null ) {
					foreach( string p in param ) {
						// Pauses 300 ms before each command line written to the shell.
						Thread.Sleep( 300 );
						process_.StandardInput.WriteLine( p );
					}
				}

				process_.BeginOutputReadLine();
				process_.BeginErrorReadLine();

				// Ends the shell after the queued commands, so WaitForExit can return before
				// timeout_.
				process_.StandardInput.WriteLine( "exit" );
				// Once the shell has exited, both streams are given up to 1000 ms each to reach
				// their end; a shell still running at timeout_ is ended with what it started.
				if( process_.WaitForExit( timeout_ ) ) {
					outputWaitHandle.WaitOne( 1000 );
					errorWaitHandle.WaitOne( 1000 );
				}
				else
					process_.Kill( true );
			}
			catch( Exception e )
			{
				throw e;
			}
			finally
			{
				process_.ErrorDataReceived -= errorHandlerInstance;
				process_.OutputDataReceived -= outputHandlerInstance;

				outputWaitHandle.Close();
				errorWaitHandle.Close();

				outputWaitHandle = null;
				errorWaitHandle = null;

				if( process_ != null ) {
					process_.Close();
					process_ = null;
				}
			}

			// Checked only after the shell has ended, so a cancel request does not cut a running
			// command short.
			if( CancellationPending ) {
				args.Cancel = true;
				return;
			}

			args.Result = output.ToString();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// raises the BackgroundWorker.ProgressChanged event.
		/// </summary>
		protected override void OnProgressChanged( System.ComponentModel.ProgressChangedEventArgs e )
		{
			base.OnProgressChanged( e );
		}
	}
}
