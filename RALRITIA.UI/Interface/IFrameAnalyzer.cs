/*
 * Produces a FrameAnalysisData, success or failure, for one frame block.
 */
using DormeLix.Presenter.Geometry;

using RALRITIA.UI.Entity;

namespace RALRITIA.UI.Interface
{
    public interface IFrameAnalyzer
    {
        FrameAnalysisData Analyze(FrameBlock frameBlock);
    }
}
