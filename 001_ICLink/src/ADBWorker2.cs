/*
 * Runs several command lines in one hidden cmd.exe in the background and hands the joined stdout
 * and stderr text to SuccessCallback. Unlike ADBWorker, the argument is a string array, written
 * line by line and followed by exit. Errors, cancels and callbacks are handled by the inherited
 * ADBWorker.OnRunWorkerCompleted.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;

namespace IC_Link
{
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
			// A null array writes no commands, so the shell only receives exit.
			string[] param = (string[])args.Argument;

			// process_ is normally null here because the finally below clears it. If a process is
			// still held, it is killed and closed first, and any exception from that is ignored.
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

			// Each handle is set when its stream delivers null Data, which marks the stream's end.
			// The waits below use these handles to learn that the last lines have arrived.
			AutoResetEvent outputWaitHandle = new AutoResetEvent( false );
			AutoResetEvent errorWaitHandle = new AutoResetEvent( false );

			// Both handlers append to the same builder, so stdout and stderr lines are mixed in
			// arrival order. The null check and the catch cover an end-of-stream that arrives
			// after the finally has closed and nulled the handle.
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

				// Commands are written before reading begins, and each one is preceded by a 300 ms
				// sleep. For example, four commands add about 1.2 s before exit is sent.
				if( param != null ) {
					foreach( string p in param ) {
						Thread.Sleep( 300 );
						process_.StandardInput.WriteLine( p );
					}
				}

				process_.BeginOutputReadLine();
				process_.BeginErrorReadLine();

				// Timeout defaults to 0, and with 0 the shell is killed at once unless it has
				// already exited, so callers must set Timeout.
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

			// Cancel is checked only after the shell has finished or been killed. It does not stop
			// the commands; it only drops their text, so no callback fires.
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
