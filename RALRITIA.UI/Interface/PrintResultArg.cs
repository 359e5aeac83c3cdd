/*
 * Carries the outcome of printing one frame block as success, cancellation or failure; block and
 * status are fixed at construction, while the error message stays settable.
 */
using RALRITIA.UI.Entity;

namespace RALRITIA.UI.Interface
{
    public class PrintResultArg
    {
        public enum Status
        {
            Success,
            Cancelled,
            Fail
        }

        public FrameBlock Block { get; private set; }

        public Status Result { get; private set; }

        public string ErrorMsg { get; set; }

        public PrintResultArg(FrameBlock frameBlock, Status status)
        {
            this.Block = frameBlock;
            this.Result = status;
        }
    }
}
