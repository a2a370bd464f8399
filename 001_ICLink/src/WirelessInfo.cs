/*
 * Holds the SSID, authentication and encryption strings of a wireless network as plain settable
 * properties. The backing fields start as empty strings, so an unset value reads as "" rather than
 * null.
 */
namespace IC_Link
{
    public class WirelessInfo
    {
        public string SSID
        {
            get { return ssid_; }
            set { ssid_ = value; }
        }
        public string Authentication
        {
            get { return authentication_; }
            set { authentication_ = value; }
        }
        public string Encryption
        {
            get { return encryption_; }
            set { encryption_ = value; }
        }
        private string ssid_ = string.Empty;

        private string authentication_ = string.Empty;

        private string encryption_ = string.Empty;
    }
}
