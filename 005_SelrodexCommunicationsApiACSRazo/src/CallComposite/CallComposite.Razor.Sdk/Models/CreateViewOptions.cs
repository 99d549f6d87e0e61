namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Options for rendering a video.
    /// </summary>
    public record CreateViewOptions
    {
        /// <summary>
        /// Optional. Value indicating whether the video should be mirrored when rendering.
        /// 
        /// Default value is <c>false</c>.
        /// </summary>
        public bool IsMirrored { get; set; } = false;

        /// <summary>
        /// Optional. Value indicating a video distortion mode.
        /// 
        /// Default value is <see cref="ScalingMode.Crop"/>.
        /// </summary>
        public ScalingMode ScalingMode { get; set; } = ScalingMode.Crop;
    }
}
