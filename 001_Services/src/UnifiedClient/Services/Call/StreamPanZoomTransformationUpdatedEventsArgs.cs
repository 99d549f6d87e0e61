/*
 * Carries an updated StreamPanZoomTransformation to event handlers; the field is readonly and set
 * only in the constructor.
 */
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services;

public class StreamPanZoomTransformationUpdatedEventsArgs : EventArgs
{
    public readonly StreamPanZoomTransformation StreamPanZoomTransformation;

    public StreamPanZoomTransformationUpdatedEventsArgs(StreamPanZoomTransformation streamPanZoomTransformation)
    {
        StreamPanZoomTransformation = streamPanZoomTransformation;
    }
}
