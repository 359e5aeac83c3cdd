/*
 * Sends messages and command strings to the active AutoCAD document, moving the call onto the
 * thread that created a hidden WinForms control when the caller runs on another thread.
 * CreateUiInvoker must run on the UI thread first. Until it does, InvokeControl is null,
 * NeedInvoke stays false, and every call runs directly on the caller's thread. WriteDebugMessage
 * and WriteInfoMessage log through Logger and then echo to the command line. WriteMessage and
 * ExcuteCommand call themselves again through Invoke whenever marshalling is needed.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using NB.Common;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Properties;
using System;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace DormeLix
{
    /// <summary>
    /// AutoCAD全家桶
    /// </summary>
    public static class ACadHelper
    {
        /// <summary>
        /// Formats message with args into the editor, prefixed by the menu name. When any link in
        /// the DocumentManager chain is null, it only logs which link is missing, and nothing
        /// reaches the command line.
        /// </summary>
        static void WriteMessage(string message, params object[] args)
        {
            // 要求使用主线程访问对象
            if (NeedInvoke)
            {
                // Runs this method again on the UI thread, where NeedInvoke is false, so the
                // second call takes the direct path.
                Invoke(() =>
                {
                    WriteMessage(message, args);
                });
                return;
            }

            // cad主线程
            if (Application.DocumentManager != null && Application.DocumentManager.MdiActiveDocument != null && Application.DocumentManager.MdiActiveDocument.Editor != null)
            {
                // message becomes part of the format string, so braces in it are placeholders
                // filled from args. For example, "{0} frames" with args 3 prints the menu name, a
                // colon and then "3 frames".
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(string.Format("{0}：{1} \r\n", Resources.main_menu_name, message), args);
            }
            else if (Application.DocumentManager == null)
            {
                Logger.Default.DebugFormat("DocumentManager is null");
            }
            else if(Application.DocumentManager.MdiActiveDocument == null)
            {
                Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument is null");
            }
            else if(Application.DocumentManager.MdiActiveDocument.Editor == null)
            {
                Logger.Default.DebugFormat("DocumentManager.MdiActiveDocument.Editor is null");
            }
            else
            {
                Logger.Default.DebugFormat("见鬼了");
            }
        }

        /// <summary>
        /// 日志打印
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public static void WriteDebugMessage(string message, params object[] args)
        {
            // The same text and args go both to the log and to the command line, so placeholders
            // in message must match args for both.
            Logger.Default.DebugFormat(message, args);
            WriteMessage(message, args);
        }

        /// <summary>
        /// 日志打印
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public static void WriteInfoMessage(string message, params object[] args)
        {
            Logger.Default.InfoFormat(message, args);
            WriteMessage(message, args);
        }
        /// <summary>
        /// 执行指令
        /// </summary>
        /// <param name="command"></param>
        public static void ExcuteCommand(string command)
        {
            // 要求使用主线程访问对象
            if (NeedInvoke)
            {
                Invoke(() =>
                {
                    ExcuteCommand(command);
                });
                return;
            }

            // Without an active document there is nowhere to send the string, so this throws. When
            // the call was marshalled, the throw happens inside Invoke, which logs it.
            if (Application.DocumentManager == null || Application.DocumentManager.MdiActiveDocument == null)
            {
                throw new System.InvalidOperationException("未打开任何文档");
            }
            // The trailing space ends the command as if typed. SendStringToExecute queues the
            // string to run after the current command returns, rather than running it inline.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute($@"{command} ", true, false, true);
        }

        /// <summary>
        /// Hidden control owned by the UI thread that serves as the reference for InvokeRequired.
        /// It is null until CreateUiInvoker runs.
        /// </summary>
        static Control InvokeControl { get; set; }
        /// <summary>
        /// false : 当前方法在调用者的线程中调用
        /// true : 当前方法需要委托到其他线程调用
        /// </summary>
        public static bool NeedInvoke
        {
            get
            {
                // 后台创建
                if (InvokeControl == null)
                {
                    // Before CreateUiInvoker there is no reference thread, so every caller runs
                    // inline.
                    return false;
                }
                // 使用InvokeControl是否需要调用
                return InvokeControl.InvokeRequired;
            }
        }
        /// <summary>
        /// 委托到UI线程公共方法执行
        /// </summary>
        /// <param name="callback"></param>
        public static void Invoke(Action callback)
        {
            //false:当前方法在调用者的线程中调用
            //true:当前方法需要委托到其他线程调用
            if (!NeedInvoke)
            {
                // On this direct path, an exception from callback propagates to the caller, unlike
                // the marshalled path below.
                callback();
                return;
            }

            // 当前调用上下文在cad后台线程，需要UI线程执行callback
            InvokeControl.Invoke(new Action(() =>
            {
                // Control.Invoke blocks the calling thread until the callback finishes on the UI
                // thread. Exceptions are caught and logged here and are not rethrown to the
                // caller.
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Logger.Default.Error("委托到UI线程执行方法发生异常", e);
                }
            }));
        }

        /// <summary>
        /// Must be called on the UI thread, because CreateControl creates the handle that ties
        /// InvokeRequired to the creating thread. Calling it again replaces the control.
        /// </summary>
        public static void CreateUiInvoker()
        {
            InvokeControl = new Control();
            InvokeControl.CreateControl();
        }
    }
}
