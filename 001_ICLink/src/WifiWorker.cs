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
			// security key, folder, authentication, encryption; anything else returns with no
			// Result set.
			object[] argArray = (object[])( args.Argument );
			if( argArray == null || argArray.Length != 5 )
				return;

			string ssid = (string)( argArray[0] );
			string strSecurityKey = (string)( argArray[1] );
			string strFolder = (string)( argArray[2] );
			string strAuthentication = (string)( argArray[3] );
			string strEncryption = (string)( argArray[4] );

			bool bRet = false;

			DateTime start = DateTime.Now;

			try
			{
				// Retries the connect call once a second until it succeeds or span_ has passed
				// since start, in which case Result is false.
				while( !WifiHelper.connect_by_no_encryption( ssid , strSecurityKey , strFolder , strAuthentication , strEncryption ) ) {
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

				string physicalAddress = WifiHelper.get_mac_address_for_specific_connected_ssid( ssid_ );

				// Polls once a second until the gateway address for the adapter with this physical
				// address starts with 192.168.43, or until told to quit.
				while( isForceQuit_ == false ) {
					tempWaitHandle.WaitOne( 1000 );

					WifiHelper.get_gate_way_ip( physicalAddress , ref ipAddrGateWay );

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
}
