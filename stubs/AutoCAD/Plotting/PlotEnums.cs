// Stand-in for AutoCAD (not Autodesk code): the plotting enums the plug-ins use.
// PlotMessageIndex and PreviewEngineFlags keep the numbers the plug-ins pass as raw values.
using System;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum PlotPaperUnit { Inches, Millimeters }

    /// <summary>Turn of the plot on the sheet. Unturned, the drawing's X runs along the short side of the
    /// medium (its second size); a quarter turn puts it along the long side.</summary>
    public enum PlotRotation { Degrees000, Degrees090, Degrees180, Degrees270 }

    /// <summary>Display plots every entity of the layout; Window plots the window area.</summary>
    public enum PlotType { Display, Window }

    public enum StdScaleType { ScaleToFit }
}

namespace Autodesk.AutoCAD.PlottingServices
{
    /// <summary>What PlotInfoValidator does when the device does not offer the medium asked for:
    /// disabled refuses, enabled takes the closest medium in size.</summary>
    public enum MatchingPolicy { MatchDisabled, MatchEnabled, MatchEnabledCustom }

    public enum PlotMessageIndex
    {
        DialogTitle = 0,
        SheetName = 1,
        SheetNameToolTip = 2,
        Status = 3,
        SheetProgressCaption = 4,
        SheetSetProgressCaption = 5,
        MessageCanceling = 6,
        MessageCancelingCurrent = 7,
        CancelSheetButtonMessage = 8,
        CancelJobButtonMessage = 9,
        MessageCount = 10
    }

    /// <summary>The user's choice when a preview page ends.</summary>
    public enum PreviewEndPlotStatus { Normal, Plot, Cancel, Next, Previous }

    /// <summary>What a preview offers besides cancel.</summary>
    [Flags]
    public enum PreviewEngineFlags { Plot = 1, NextSheet = 2, PreviousSheet = 4 }

    public enum ProcessPlotState { NotPlotting, ForegroundPlotting }
}
