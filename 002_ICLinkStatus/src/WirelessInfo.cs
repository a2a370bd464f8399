/*
 * Holds one wireless network's SSID, authentication and encryption as plain strings. Each property
 * reads and writes its own field with no checks, so setters accept null.
 */
namespace IC_Link_Status
{
    public class WirelessInfo
    {
        public string SSID
        {
            set
            {
                this.ssid_ = value;
            }
            get
            {
                return this.ssid_;
            }
        }
        public string Authentication
        {
            set
            {
                this.authentication_ = value;
            }
            get
            {
                return this.authentication_;
            }
        }
        public string Encryption
        {
            set
            {
                this.encryption_ = value;
            }
            get
            {
                return this.encryption_;
            }
        }
        /// <summary>
        /// Starts empty, so a new instance reports "" rather than null until a setter assigns null.
        /// </summary>
        private string ssid_ = string.Empty;
        private string authentication_ = string.Empty;
        private string encryption_ = string.Empty;
    }
}
