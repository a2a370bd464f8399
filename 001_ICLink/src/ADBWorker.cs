using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace IC_Link
{
	/// <summary>
	/// adb worker: runs one adb command line through cmd.exe in the background and hands the
	/// shell's whole text to SuccessCallback. The base of every worker.
	/// </summary>
	public class ADBWorker : BackgroundWorker
	{
		protected Process process_ = null;
		/// <summary>
		/// Milliseconds that the shell is given to exit.
		/// </summary>
		protected int timeout_ = 0;
		private int waitTime_ = 0;
		private bool isUsingKillServer_ = false;

		public event Action<string> OutputCallBack;
		public event Action<object> SuccessCallback;

		public int Timeout
		{
			get { return timeout_; }
			set { timeout_ = value; }
		}

		/// <summary>
		/// Milliseconds slept before the command runs.
		/// </summary>
		public int WaitTime
		{
			get { return waitTime_; }
			set { waitTime_ = value; }
		}

		/// <summary>
		/// When set, "adb kill-server" runs first, so the command starts a fresh adb server.
		/// </summary>
		public bool IsUsingKillServer
		{
			get { return isUsingKillServer_; }
			set { isUsingKillServer_ = value; }
		}

		/// <summary>
		/// run on background
		/// </summary>
		protected override void OnDoWork( DoWorkEventArgs args )
		{
			string command = (string)args.Argument;

			if( waitTime_ > 0 )
				Thread.Sleep( waitTime_ );

			process_ = new Process();
			process_.StartInfo.FileName = "cmd.exe";
			process_.StartInfo.UseShellExecute = false;
			process_.StartInfo.RedirectStandardInput = true;
			process_.StartInfo.RedirectStandardOutput = true;
			process_.StartInfo.RedirectStandardError = true;
			process_.StartInfo.CreateNoWindow = true;

			StringBuilder output = new StringBuilder();
			// A null Data marks the end of a stream; both streams go into one text.
			CountdownEvent streamsEnded = new CountdownEvent( 2 );
			DataReceivedEventHandler handler = ( object sender, DataReceivedEventArgs e ) =>
			{
				if( e.Data == null ) {
					streamsEnded.Signal();
					return;
				}
				lock( output ) {
					output.AppendLine( e.Data );
				}
			};
			process_.OutputDataReceived += handler;
			process_.ErrorDataReceived += handler;

			try
			{
				process_.Start();
				process_.StandardInput.AutoFlush = true;
				process_.BeginOutputReadLine();
				process_.BeginErrorReadLine();

				if( isUsingKillServer_ ) {
					// The adb path is the command's first token, quoted as every caller writes it.
					process_.StandardInput.WriteLine( command.Substring( 0 , command.IndexOf( '"' , 1 ) + 1 ) + " kill-server" );
				}
				process_.StandardInput.WriteLine( command );
				process_.StandardInput.WriteLine( "exit" );

				// Once the shell has exited, its last lines are given a moment to arrive; an adb
				// server started meanwhile may hold the streams open, so the wait is bounded. A
				// shell still running at timeout_ is ended with what it started.
				if( process_.WaitForExit( timeout_ ) )
					streamsEnded.Wait( 1000 );
				else
					process_.Kill( true );
			}
			finally
			{
				process_.OutputDataReceived -= handler;
				process_.ErrorDataReceived -= handler;
				process_.Close();
				process_ = null;
			}

			if( CancellationPending ) {
				args.Cancel = true;
				return;
			}

			lock( output ) {
				args.Result = output.ToString();
			}
		}

		/// <summary>
		/// An error goes to OutputCallBack, a result to SuccessCallback; a cancel calls neither.
		/// </summary>
		protected override void OnRunWorkerCompleted( RunWorkerCompletedEventArgs e )
		{
			if( e.Error != null ) {
				if( OutputCallBack != null )
					OutputCallBack( e.Error.Message );
			}
			else if( !e.Cancelled && SuccessCallback != null ) {
				SuccessCallback( e.Result );
			}
			base.OnRunWorkerCompleted( e );
		}
	}
}
