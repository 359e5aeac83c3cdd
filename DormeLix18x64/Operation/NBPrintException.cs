/*
 * Exception that carries a message together with the FrameBlock it concerns, readable through
 * Block.
 */
using RALRITIA.UI.Entity;
using System;

namespace DormeLix.Operation
{
    class NBPrintException:Exception
    {
        public NBPrintException(FrameBlock block, string msg):base(msg)
        {
            Block = block;
        }

        public FrameBlock Block { get; private set; }
    }
}
