/*
 * A borderless Panel that asks WebBrowserFactory for a browser host, docks the host's control to
 * fill itself, and disposes that control along with the panel. The factory always builds an
 * IEWebBrowserHost.
 */
using RALRITIA.Common;
using RALRITIA.Connection;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALRITIA.UI
{
    public class NEWebBrowser : Panel
    {
        [Browsable(false)]
        public INEWebBrowserHost WebBrowserHost
        {
            get;
            private set;
        }

        public NEWebBrowser(): base()
        {
            this.Padding = new Padding(0);
            this.Margin = new Padding(0);
            this.WebBrowserHost = WebBrowserFactory.Create();
            this.WebBrowserHost.WebBrowser.Margin = new Padding(0);
            this.WebBrowserHost.WebBrowser.Dock = DockStyle.Fill;
            // Names the child after its runtime type, e.g. "WebBrowser" for the IE host.
            WebBrowserHost.WebBrowser.Name = WebBrowserHost.WebBrowser.GetType().Name;
            this.Controls.Add(WebBrowserHost.WebBrowser);
        }
        /// <summary>
        /// Disposes the panel first, then the hosted control, on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if(this.WebBrowserHost!= null)
            {
                this.WebBrowserHost.WebBrowser.Dispose();
            }
        }

    }


    public class WebBrowserFactory
    {
        public static INEWebBrowserHost Create()
        {
            return new IEWebBrowserHost();
        }
    }
}
