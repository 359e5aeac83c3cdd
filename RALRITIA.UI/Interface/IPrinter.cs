/*
 * Plotting service. It prints one frame block to an output path, or prints or previews a list of
 * plot requests, each time with a named device and style sheet. One event reports a print result
 * and another the end of a batch.
 */
using System;
using System.Collections.Generic;

using RALRITIA.UI.Entity;

namespace RALRITIA.UI.Interface
{
    public delegate void OnPrintEndEventHandler(object sender, PrintResultArg arg);

    public interface IPrinter
    {
        event OnPrintEndEventHandler OnPrindEnd;
        event EventHandler<System.EventArgs> OnBatchPrintEnd;

        void Print(FrameBlock frameBlock, string deviceName, string styleSheet, string outPath);
        void Print(List<PlotRequest> requests, string deviceName, string styleSheet);
        void Preview(List<PlotRequest> requests, string deviceName, string styleSheet);

    }
}
