using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows;

namespace IC_Link_Status
{
	public class WifiWorker : ADBWorker
	{
		//--------------------------------------------------------
		//
		// ”h¶ƒNƒ‰ƒX‚ÌƒIƒoƒ‰ƒCƒh
		//
		//--------------------------------------------------------
		protected override void OnDoWork(DoWorkEventArgs args)
		{
			object[] arguments = (object[])args.Argument;
			// Argument must be a five-element object array; anything else leaves Result unset.
			if (arguments==null || arguments.Length!=5)
			{
				return;
			}
			string serial            = (string)arguments[0];
			string timer_group       = (string)arguments[1];
			string lbl_wifi_ssid     = (string)arguments[2];
			string lbl_wifi_password = (string)arguments[3];
			string lbl_wifi_auth     = (string)arguments[4];
			bool result = false;
			try
			{
				result = WifiHelper.connect_by_no_encryption(serial, timer_group, lbl_wifi_ssid ,lbl_wifi_password,lbl_wifi_auth);
				if (result)
				{
					// The profile is saved only after a successful connect.
					WifiHelper.dump_profile(serial, lbl_wifi_ssid);
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			args.Result = result;
		}


	}
}
