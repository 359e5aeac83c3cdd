/*
 * Bag of host, system and screen details, sent as the Data of the login statistics upload.
 */
using System.Windows.Forms;

namespace RALRITIA.UI
{
    public class AcadInfo
    {
        public string AcadVersion { get; set; }

        public string AcadBit { get; set; }

        public string SystemVersion { get; set; }

        public Screen[] Screens { get; set; }
    }
}
