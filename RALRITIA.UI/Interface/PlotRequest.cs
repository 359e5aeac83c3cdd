/*
 * Bundles a frame block with its output paths and untyped layout and plot setting objects for one
 * plot.
 */
using RALRITIA.UI.Entity;
using System.Collections.Generic;

namespace RALRITIA.UI.Interface
{
    public class PlotRequest
    {
        public FrameBlock FrameBlock { get; set; }
        public List<string> OutPaths { get; set; }
        public object Layout { get; set; }
        public object PlotSetting { get; set; }
    }
}
