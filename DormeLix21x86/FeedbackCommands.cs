/*
 * Registers NB_SYJC, which hands a fixed feedback web address to UtilityHelper.VisitLink each time
 * it runs, without any catch or analytics event.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using NB.Common;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;
using RALRITIA.UI.Analytics;

namespace DormeLix
{
    public class FeedbackCommands : CommandsBase
    {
        const string FEED_BACK_URL = "http://feedback.example/";

        

        [CommandMethod("NB_SYJC")]
        public virtual void Feedback()
        {
            UtilityHelper.VisitLink(FEED_BACK_URL);
        }
    }
}
