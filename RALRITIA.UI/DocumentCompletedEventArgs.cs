/*
 * Browser-neutral page-loaded event data: the control, its native arguments, and a way to run
 * script.
 */
using System;
using System.Windows.Forms;

namespace RALRITIA.UI
{
    public abstract class DocumentCompletedEventArgs : EventArgs
    {
        public abstract Control Browser { get; }

        public abstract EventArgs Args { get; }

        public abstract void RunJavascript(string javascript);
    }
}
