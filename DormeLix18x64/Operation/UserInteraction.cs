/*
 * Wraps an EditorUserInteraction so shared UI code can hand control back to AutoCAD through
 * IUserInteraction. SwitchToACAD ends the wrapped interaction and then, while holding a document
 * lock, makes the active document's window the active window with the Win32 SetActiveWindow call.
 * Disposing the wrapper disposes the wrapped interaction once; the finalizer path leaves it alone.
 */
using RALRITIA.UI.Interface;

using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace DormeLix.Operation
{
    class UserInteraction : IUserInteraction, IDisposable
    {
        [DllImport("User32.dll", SetLastError = true)]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        EditorUserInteraction _acInteraction;

        /// <summary>
        /// This object takes ownership of the interaction, since Dispose disposes it.
        /// </summary>
        public UserInteraction(EditorUserInteraction interaction)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var hsource = GetForegroundWindow();

            _acInteraction = interaction;
        }

        #region IUserInteraction Members
        public void SwitchToACAD()
        {
            _acInteraction.End();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor doceditor = doc.Editor;
            using (doc.LockDocument())
            {
                SetActiveWindow(doc.Window.Handle);
            }
        }

        #endregion

        #region Stub

        #region IDisposable Members
        bool disposedValue = false;
        /// <summary>
        /// disposedValue stops a second Dispose from disposing the interaction again. The finalizer
        /// passes false, which skips the managed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    _acInteraction.Dispose();
                }
            }
            this.disposedValue = true;
        }

        ~UserInteraction()
        {
            // Do not change this code.  Put cleanup code in Dispose(ByVal disposing As Boolean) above.
            this.Dispose(false);
        }

        /// <summary>
        /// GC.SuppressFinalize is not called, so the finalizer still runs later and finds
        /// disposedValue already true.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(ByVal disposing As Boolean) above.
            this.Dispose(true);
        }
        #endregion

        #endregion
    }
}
