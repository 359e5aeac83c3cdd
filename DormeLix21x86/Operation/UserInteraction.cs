/*
 * Connects a UI form's request to return to the drawing with the AutoCAD editor interaction it
 * wraps. SwitchToACAD ends that interaction and then activates the active document's window while
 * the document is locked. The wrapped interaction is owned by this object: Dispose releases it
 * once, and the finalizer does not touch it.
 */
using System;
using acapp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Acgi = Autodesk.AutoCAD.Internal;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows.Interop;

using System.Runtime.InteropServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;

namespace DormeLix.Operation
{
    class UserInteraction : RALRITIA.UI.Interface.IUserInteraction, IDisposable
    {
        [DllImport("User32.dll", EntryPoint = "SetActiveWindow", SetLastError = true)]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        EditorUserInteraction _acInteraction;

        /// <summary>
        /// The interaction passed in is stored and owned from here on; Dispose will dispose it.
        /// </summary>
        public UserInteraction(EditorUserInteraction interaction)
        {
            var doc = acapp.DocumentManager.MdiActiveDocument;

            var hnd = GetForegroundWindow();

            _acInteraction = interaction;
        }

        public void SwitchToACAD()
        {
            // The interaction is ended before the window is activated.
            _acInteraction.End();
            var doc = acapp.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            // The document is locked only while its window is activated.
            using (doc.LockDocument())
            {
                SetActiveWindow(doc.Window.Handle);
            }
        }



        private bool disposedValue;
        /// <summary>
        /// disposedValue makes repeat calls do nothing; managed cleanup runs only when disposing is
        /// true, as the finalizer passes false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _acInteraction.Dispose();
                }

                disposedValue = true;
            }
        }

        ~UserInteraction()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }

}
