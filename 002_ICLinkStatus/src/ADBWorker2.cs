/*
 * Runs a list of command lines through a hidden cmd.exe shell on the worker thread and returns
 * what the shell wrote to standard output as one string. A shell left in process_ from an earlier
 * run is killed first. Commands are written to redirected standard input 300 ms apart, then output
 * and error lines are collected asynchronously into separate builders, and a wait handle is set
 * when each stream ends. The finally block detaches the handlers, closes the handles and releases
 * process_ whether the run finished, timed out or threw. If cancellation is pending after the run,
 * no result is set.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;

namespace IC_Link_Status
{
	public class ADBWorker2 : ADBWorker
	{
		public ADBWorker2():base()
		{

		}

		//--------------------------------------------------------
		//
		// ”h¶ƒNƒ‰ƒX‚ÌƒIƒoƒ‰ƒCƒh
		//
		//--------------------------------------------------------
		protected override void OnDoWork(DoWorkEventArgs args)
		{
			// The argument is cast to string[]; null is allowed, and then only "exit" is sent to
			// the shell.
			string[] arg = (string[])args.Argument;

			// ‘OA—p‚ÉŽc‚Á‚Ä‚¢‚é‚̂ΐßŒêÁ‚·
			if (process_ != null)
			{
				// A failure here, for example when the old process has already exited, is ignored
				// because process_ is replaced straight after.
				try
				{
					process_.Kill();
					process_.Close();
					process_ = null;
				}
				catch (Exception)
				{
				}
			}
			process_ = new Process();
			process_.StartInfo.FileName = "cmd.exe";
			// Process only allows stream redirection when UseShellExecute is false.
			process_.StartInfo.UseShellExecute = false;
			process_.StartInfo.RedirectStandardInput  = true;
			process_.StartInfo.RedirectStandardOutput = true;
			process_.StartInfo.RedirectStandardError  = true;
			process_.StartInfo.CreateNoWindow = true;

			// [‰ß]•¶Žš—ñ‚ªs‚²‚ÆŽæ“¾‚Å‚«‚È‚¢˜_—‚Ì“K—p
			StringBuilder output = new StringBuilder();
			StringBuilder error  = new StringBuilder();

			AutoResetEvent outputWaitHandle = new AutoResetEvent(false);
			AutoResetEvent errorWaitHandle  = new AutoResetEvent(false);

			Action<Object, DataReceivedEventArgs>
			OnOutputDataReceived=(x,e)=>{
				// A null Data marks the end of the stream; the handle check skips Set once the
				// finally block has nulled the captured variable.
				if (e.Data == null)
				{
					try
					{
						if (outputWaitHandle!=null){
							outputWaitHandle.Set();
						}
					}
					catch
					{
					}
				}
				else
				{
					// AppendLine adds a newline after each line, so a non-empty result ends with
					// one.
					output.AppendLine(e.Data);
				}
			};
			Action<Object, DataReceivedEventArgs>
			OnErrorDataReceived=(sender,e)=>{
				if (e.Data == null)
				{
					try
					{
						if(errorWaitHandle != null)
						{
							errorWaitHandle.Set();
						}
					}catch{}
				}
				else
				{
					error.AppendLine(e.Data);
				}
			};

			DataReceivedEventHandler OutputDataReceivedEventHandler;
			DataReceivedEventHandler ErrorDataReceivedEventHandler;
			// The handlers are kept in variables so the same instances can be removed in the
			// finally block.
			OutputDataReceivedEventHandler = new DataReceivedEventHandler(OnOutputDataReceived.Invoke);
			ErrorDataReceivedEventHandler  = new DataReceivedEventHandler(OnErrorDataReceived.Invoke);
			process_.OutputDataReceived += OutputDataReceivedEventHandler;
			process_.ErrorDataReceived  += ErrorDataReceivedEventHandler;

			try
			{
				try
				{
					process_.Start();
					// AutoFlush makes each WriteLine reach cmd.exe at once instead of waiting in a
					// buffer.
					process_.StandardInput.AutoFlush=true;
					if (arg!=null)
					{
						foreach(string s in arg)
						{
							// The pause comes before every command, so three commands take about
							// 900 ms before reading begins.
							Thread.Sleep(300);
							process_.StandardInput.WriteLine(s);
						}
					}
					process_.BeginOutputReadLine();
					process_.BeginErrorReadLine();
					// "exit" ends cmd.exe after the queued commands, so WaitForExit can return
					// before timeout_; once it has, the last lines are given up to 1000 ms to arrive.
					// A shell still running at timeout_ is ended with what it started, and its cut
					// output goes to no caller as a result.
					process_.StandardInput.WriteLine("exit");
					if (process_.WaitForExit(timeout_))
					{
						// Only the output stream's end is awaited here; error lines that arrive
						// later may be missed.
						outputWaitHandle.WaitOne(1000);
					}
					else
					{
						process_.Kill(true);
						throw new TimeoutException(string.Format("adb did not finish within {0} ms", timeout_));
					}
				}
				catch (Exception e)
				{
					throw e;
				}
			}
			finally
			{
				process_.ErrorDataReceived  -= ErrorDataReceivedEventHandler;
				process_.OutputDataReceived -= OutputDataReceivedEventHandler;

				outputWaitHandle.Close();
				errorWaitHandle.Close();
				// Nulling the captured variables makes any late data callback skip Set on a closed
				// handle.
				outputWaitHandle = errorWaitHandle = null;

				if (process_ != null)
				{
					process_.Close();
					process_ = null;
				}
			}

			// Cancellation is checked only after the shell has finished, so a cancel request does
			// not cut the shell short.
			if (this.CancellationPending)
			{
				args.Cancel = true;
				return;
			}

			// Œ‹‰Ê‚ðÝ’èA‚P‚‚Ì•¶Žš—ñ‚ð•Ô‚·
			args.Result = output.ToString();
		}

		/// <summary>
		/// Both overrides only forward to the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		protected override void OnProgressChanged(ProgressChangedEventArgs e)
		{
			base.OnProgressChanged(e);
		}
	}
}
