/*
 * Event data for a preview: the list of plot requests plus the device and style sheet strings.
 */
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using System;
using System.Collections.Generic;

namespace RALRITIA.UI.Window
{
    public class PreviewArg : EventArgs
    {
        public List<PlotRequest> Requests { get; set; }
        public string Device { get; set; }
        public string StyleSheet { get; set; }
    }
}
