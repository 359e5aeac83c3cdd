/*
 * Binds five comment-related names from CommandNames to public methods through CommandMethod
 * attributes, so AutoCAD runs the matching method when a name is typed or sent. The methods share
 * no state and need no call order.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using NB.Common;
using RALRITIA.UI;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Properties;
using RALRITIA.UI.Window;
using DormeLix.Operation;
using DormeLix.Presenter.Geometry;

namespace DormeLix
{
    /// <summary>
    /// Registers the comment command names with AutoCAD.
    /// </summary>
    public class CommentCommands : CommandsBase
    {
        /// <summary>
        /// The command text comes from the CommandNames constant, so renaming a command means
        /// changing it there.
        /// </summary>
        [CommandMethod(CommandNames.CMD_InsertComment)]
        public void InsertComment()
        {
        }

        [CommandMethod(CommandNames.CMD_DownloadLastComment)]
        public void DownloadLastComment()
        {
        }

        [CommandMethod(CommandNames.CMD_ShowPendingComments)]
        public void ShowPendingComments()
        {
        }

        [CommandMethod(CommandNames.CMD_ShowAllComments)]
        public void ShowAllComments()
        {
        }
        [CommandMethod(CommandNames.CMD_GenReviewForm)]
        public void GenReviewForm()
        {
        }
    }
}
