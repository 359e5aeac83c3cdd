/*
 * Sends plugin messages to the active AutoCAD command line and to the logger, moves calls onto one
 * chosen thread through a hidden control, queues command strings, and reads printer paths from a
 * preferences object. WriteDebugMessage and WriteInfoMessage log first and then call WriteMessage,
 * which, like ExcuteCommand, calls itself again through Invoke when NeedInvoke is true. Until
 * CreateUiInvoker runs, NeedInvoke is false and every call runs on the caller's thread. ObjectWarp
 * reads any object's properties by name through TypeDescriptor, and AcadPreferencesWarp uses it
 * for the Files sub-object.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using NB.Common;
using RALRITIA.UI.Analytics;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcadColor = Autodesk.AutoCAD.Colors.Color;

namespace DormeLix
{
    /// <summary>
    /// All state here is static, so once CreateUiInvoker has run, marshalling applies to every
    /// caller in the process.
    /// </summary>
    public static class ACadHelper
    {

        /// <summary>
        /// Builds a format string of the main menu name, the message and a CRLF, then lets
        /// Editor.WriteMessage apply args to it; for example "done {0}" with args 3 prints
        /// "&lt;menu name&gt;：done 3". If the document manager, active document or editor is null,
        /// it logs at debug level which one is missing and prints nothing.
        /// </summary>
        private static void WriteMessage(string message, params object[] args)
        {
            if (NeedInvoke)
            {
                // The repeated call runs on the control's thread, where NeedInvoke is false, so it
                // goes on to write directly.
                Invoke(() =>
                {
                    WriteMessage(message, args);
                });

                return;
            }

            if (AcadApp.DocumentManager != null
                && AcadApp.DocumentManager.MdiActiveDocument != null
                && AcadApp.DocumentManager.MdiActiveDocument.Editor != null)
            {
                AcadApp.DocumentManager.MdiActiveDocument.Editor.WriteMessage(string.Format("{0}：{1} \r\n", RALRITIA.UI.Properties.Resources.main_menu_name, message), args);
            }
            else
            {
                if (AcadApp.DocumentManager == null)
                {
                    Logger.Default.DebugFormat("DocumentManager is null");
                    return;
                }

                if (AcadApp.DocumentManager.MdiActiveDocument == null)
                {
                    Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument is null");
                    return;
                }

                if (AcadApp.DocumentManager.MdiActiveDocument.Editor == null)
                {
                    Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument.Editor is null");
                    return;
                }

                Logger.Default.DebugFormat("见鬼了");
            }

        }

        /// <summary>
        /// The same message and args are formatted separately by the logger and by the editor.
        /// </summary>
        public static void WriteDebugMessage(string message, params object[] args)
        {
            Logger.Default.DebugFormat(message, args);

            WriteMessage(message, args);
        }

        public static void WriteInfoMessage(string message, params object[] args)
        {
            Logger.Default.InfoFormat(message, args);

            WriteMessage(message, args);
        }


        /// <summary>
        /// Bound at run time through dynamic, so a member missing on the passed object throws
        /// RuntimeBinderException when called.
        /// </summary>
        public static string GetPrinterConfigPath(dynamic acadPreferences)
        {
            return acadPreferences.Files.PrinterConfigPath;
        }

        public static string GetPrinterDescPath(dynamic acadPreferences)
        {
            return acadPreferences.Files.PrinterDescPath;
        }

        public static string GetPrinterStyleSheetPath(dynamic acadPreferences)
        {
            return acadPreferences.Files.PrinterStyleSheetPath;
        }

        /// <summary>
        /// Appends a space so the command text ends as if confirmed, and throws
        /// InvalidOperationException when no document is open. The string is queued on the active
        /// document rather than run inside this call.
        /// </summary>
        public static void ExcuteCommand(string command)
        {
            if (NeedInvoke)
            {
                Invoke(() =>
                {
                    ExcuteCommand(command);
                });

                return;
            }

            if (AcadApp.DocumentManager == null ||
                AcadApp.DocumentManager.MdiActiveDocument == null)
            {
                throw new InvalidOperationException("未打开任何文档");
            }

            AcadApp.DocumentManager.MdiActiveDocument.SendStringToExecute(string.Format("{0} ", command), true, false, true);
        }


        #region UI管理

        /// <summary>
        /// The thread that creates this control's handle is the one Invoke sends calls to; it stays
        /// null until CreateUiInvoker runs.
        /// </summary>
        static Control InvokeControl { get; set; }

        public static bool NeedInvoke
        {
            get
            {
                if (InvokeControl == null)
                    return false;


                return InvokeControl.InvokeRequired;
            }
        }

        /// <summary>
        /// Runs the callback synchronously in both cases. On the direct path its exceptions reach
        /// the caller; on the marshalled path they are logged and uploaded and not rethrown.
        /// </summary>
        public static void Invoke(Action callback)
        {
            if(!NeedInvoke)
            {
                callback();
                return;
            }
            
            InvokeControl.Invoke(new Action(() =>
            {
                try
                {
                    callback();
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("委托到UI线程执行方法发生异常", ex);
                    new ExceptionAnalyticsItem(ex).UploadAsync();
                }
            }));

        }

        public static void CreateUiInvoker()
        {
            InvokeControl = new Control();
            // Creating the handle now makes InvokeRequired and Invoke work against the calling
            // thread.
            InvokeControl.CreateControl();
        }

        #endregion

        /// <summary>
        /// Reads the Files object once, in the constructor. Each path property looks its value up
        /// again on every access.
        /// </summary>
        public class AcadPreferencesWarp : ObjectWarp
        {
            public ObjectWarp Files { get; private set; }

            public string PrinterConfigPath { get { return Files.GetValue<string>("PrinterConfigPath"); } }
            public string PrinterDescPath { get { return Files.GetValue<string>("PrinterDescPath"); } }
            public string PrinterStyleSheetPath { get { return Files.GetValue<string>("PrinterStyleSheetPath"); } }

            public AcadPreferencesWarp(object warp) : base(warp)
            {
                this.Files = new ObjectWarp(this.GetValue<object>("Files"));
            }
        }

        public class ObjectWarp
        {
            public object Warp { get; private set; }

            public ObjectWarp(object warp)
            {
                this.Warp = warp;
                // Descriptors are taken once, so later lookups use the properties the wrapped
                // object had at construction.
                _properties = TypeDescriptor.GetProperties(this.Warp);
            }

            /// <summary>
            /// The lookup is case-sensitive. An unknown name leaves p null, so GetValue throws
            /// NullReferenceException, and a value of another type throws InvalidCastException on
            /// the cast.
            /// </summary>
            public TValue GetValue<TValue>(string propertyName)
            {
                var p = _properties.Find(propertyName, false);
                return (TValue)p.GetValue(Warp);
            }
            private PropertyDescriptorCollection _properties;
        }
    }
}
