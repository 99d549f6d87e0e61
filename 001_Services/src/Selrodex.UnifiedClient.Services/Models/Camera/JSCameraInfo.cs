using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.Camera
{
    /// <summary>
    /// Response value for getting device camera information from JavaScript.
    /// Refer to MediaDeviceInfo in Browser API
    /// https://developer.mozilla.org/en-US/docs/Web/API/MediaDeviceInfo
    /// </summary>
    public class JSCameraInfo
    {
        public string DisplayName => Id;

        public string Id { get; set; } = string.Empty;
        public string DeviceId { get; set; } = string.Empty;
        public string Facing { get; set; } = string.Empty;
        public long Width { get; set; }
        public long Height { get; set; }
    }
}
