/*
 * Registers the feedback command, which passes the address held in FEED_BACK_URL to
 * UtilityHelper.VisitLink.
 */
using NB.Common;
using RALRITIA.UI;
using System.Windows.Forms;

namespace DormeLix
{
    public class FeedbackCommands : CommandsBase
    {
        const string FEED_BACK_URL = "https://www.wjx.top/jq/SURVEY_ID.aspx";
        [Autodesk.AutoCAD.Runtime.CommandMethod(CommandNames.CMD_Feedback)]
        public virtual void Feedback()
        {
            UtilityHelper.VisitLink(FEED_BACK_URL);
        }
    }
}
