/*
 * Plain holder for one detected device. Its three text fields start as empty strings, and
 * DetectTime stays at DateTime's default until set. ToString puts all four values on one line.
 */
using System;

namespace IC_Link_Status
{
    /// <summary>
    /// The supported phone found on USB: its model, the USB drive model it came with, its adb
    /// state and when it was found.
    /// </summary>
    public class AndroidDeviceInfo
    {
        /// <summary>
        /// The setters store null as given; nothing turns it into an empty string.
        /// </summary>
        public string ProductTag
        {
            set
            {
                this.productTag_ = value;
            }
            get
            {
                return this.productTag_;
            }
        }
        public string USBModel
        {
            set
            {
                this.usbModel_ = value;
            }
            get
            {
                return this.usbModel_;
            }
        }
        public string Status
        {
            set
            {
                this.status_ = value;
            }
            get
            {
                return this.status_;
            }
        }
        public DateTime DetectTime
        {
            set
            {
                this.detectTime_ = value;
            }
            get
            {
                return this.detectTime_;
            }
        }
        private string productTag_ = string.Empty;
        private string usbModel_ = string.Empty;
        private string status_ = string.Empty;
        /// <summary>
        /// Left unset, this is DateTime.MinValue, and ToString prints that value.
        /// </summary>
        private DateTime detectTime_;

        /// <summary>
        /// DetectTime is formatted with the current culture's default date and time pattern.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ProductTag : {0}, USBModel : {1}, Status : {2}, DetectTime : {3}",
                this.ProductTag, this.USBModel, this.Status, this.DetectTime);
        }
    }
}
