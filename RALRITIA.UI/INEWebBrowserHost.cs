/*
 * Wraps an embedded browser control. It exposes the underlying Windows Forms control, URL, cookies
 * and title, lets callers run or call JavaScript and set HTML content, and raises events for title
 * changes, finished loads and load errors. ComVisible exposes the interface to COM.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

namespace RALRITIA.UI
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public interface INEWebBrowserHost
    {
        Control WebBrowser { get; }
        string Url { get; set; }
        IDictionary<string, string> Cookie { get; set; }
        string Title { get; }

        void CallJsFunction(string function, params object[] args);
        void ExecuteJavaScript(string jscode);
        void SetContent(string html);
        void ShowDebuger();
        void Reload();

        event EventHandler<System.EventArgs> TitleChanged;
        event EventHandler<DocumentCompletedEventArgs> DocumentCompleted;
        event EventHandler<WebBrowserLoadErrorEventArgs> LoadError;
    }
}
