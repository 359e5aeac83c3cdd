/*
 * Immutable event data for a failed browser page load: an error code, its text and the failing
 * URL, all set by the constructor.
 */
using System;

namespace RALRITIA.UI
{
    public class WebBrowserLoadErrorEventArgs : EventArgs
    {
        public long ErrorCode { get; private set; }
        public string ErrorText { get; private set; }
        public string ErrorUrl { get; private set; }

        public WebBrowserLoadErrorEventArgs(long errorCode, string errorText, string errorUrl)
        {
            this.ErrorCode = errorCode;
            this.ErrorText = errorText;
            this.ErrorUrl = errorUrl;
        }
    }
}
