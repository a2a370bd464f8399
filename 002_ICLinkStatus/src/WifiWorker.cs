/*
 * Connects to a Wi-Fi network on a background worker through WifiHelper, saves its profile to a
 * folder on success, and returns the outcome as a bool in args.Result.
 */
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
			// Any other shape returns with Result left unset; the five elements must be strings in
			// the order ssid, key, folder, authentication, encryption.
			if (arguments==null || arguments.Length!=5)
			{
				return;
			}
			string ssid           = (string)arguments[0];
			string key            = (string)arguments[1];
			string folder         = (string)arguments[2];
			string authentication = (string)arguments[3];
			string encryption     = (string)arguments[4];
			bool result = false;
			try
			{
				result = WifiHelper.connect_by_no_encryption(ssid, key, folder, authentication, encryption);
				if (result)
				{
					// If saving the profile throws, the exception propagates and no result is set.
					WifiHelper.dump_profile(ssid, folder);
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
