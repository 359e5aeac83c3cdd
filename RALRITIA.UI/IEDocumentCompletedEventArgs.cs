/*
 * Wraps a WinForms WebBrowser load-completed event in the browser-neutral
 * DocumentCompletedEventArgs and runs script by appending a script element to the page.
 */
using System;
using System.Windows.Forms;

namespace RALRITIA.UI
{
    public class IEDocumentCompletedEventArgs : DocumentCompletedEventArgs
    {
        public WebBrowser WebBrowser { get; private set; }

        public override Control Browser
        {
            get
            {
                return WebBrowser;
            }
        }

        public WebBrowserDocumentCompletedEventArgs EventArgs { get; private set; }

        public override EventArgs Args
        {
            get
            {
                return EventArgs;
            }
        }

        public IEDocumentCompletedEventArgs(WebBrowser webBrowser, WebBrowserDocumentCompletedEventArgs args)
        {
            this.WebBrowser = webBrowser;
            this.EventArgs = args;
        }

        /// <summary>
        /// Needs a loaded document with a body. Each call appends another script element with the
        /// same id rather than replacing the earlier one.
        /// </summary>
        public override void RunJavascript(string javascript)
        {
            HtmlElement script = WebBrowser.Document.CreateElement("script");
            script.Id = "newebbrowserjs";
            script.SetAttribute("type", "text/javascript");
            script.SetAttribute("text", javascript);
            WebBrowser.Document.Body.AppendChild(script);
        }
    }
}
