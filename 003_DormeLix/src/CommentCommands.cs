using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using FrameworkPatch.Delegates;
using NB.Common;
using RALRITIA.UI;
using RALRITIA.UI.Connection;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Properties;
using RALRITIA.UI.Window;
using DormeLix.Comment.Dic;
using DormeLix.Operation;
using DormeLix.Presenter.Geometry;
using DormeLix.Presenter.Operation;

namespace DormeLix
{
    /// <summary>
    /// Registers the comment command names with AutoCAD.
    /// </summary>
    public class CommentCommands : CommandsBase
    {
        [CommandMethod(CommandNames.Comment)]
        public void InsertComment()
        {
        }

        [CommandMethod(CommandNames.Download)]
        public void DownloadLastComment()
        {
        }

        [CommandMethod(CommandNames.View)]
        public void ShowPendingComments()
        {
        }

        [CommandMethod(CommandNames.CheckView)]
        public void ShowAllComments()
        {
        }
        [CommandMethod(CommandNames.Review)]
        public void GenReviewForm()
        {
        }
    }
}
