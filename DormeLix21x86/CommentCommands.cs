/*
 * Registers five command names whose handler bodies are empty. Running any of them returns at once
 * with no prompt, message or analytics upload, unlike the other command classes, which wrap their
 * work in try/finally to record a click.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using DormeLix.Operation;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Window;
using DormeLix.Presenter.Geometry;
using System.Windows.Forms;
using System;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;
using RALRITIA.UI.Analytics;
using NB.Common;
namespace DormeLix
{
    /// <summary>
    /// These comment commands are registered but do nothing when run.
    /// </summary>
    public class CommentCommands : CommandsBase
    {
        [CommandMethod("NB_CLPZ")]
        public void InsertComment()
        {
        }

        [CommandMethod("NB_XZZXPZ")]
        public void DownloadLastComment()
        {
        }

        [CommandMethod("NB_XSDCLPZ")]
        public void ShowPendingComments()
        {
        }

        [CommandMethod("NB_CKSYPZ")]
        public void ShowAllComments()
        {
        }

        /// <summary>
        /// Empty like the other four, so it returns without doing anything.
        /// </summary>
        [CommandMethod("NB_SCJSD")]
        public void GenReviewForm()
        {

        }
    }
}
