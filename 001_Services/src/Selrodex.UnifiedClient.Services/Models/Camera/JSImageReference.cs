/*
 * Points to an image by blob URL, with its pixel size and an identifier string.
 */
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.Camera
{
    public class JSImageReference
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string, so two references never share an Id unless
        /// one is assigned.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string BlobUrl { get; set; } = string.Empty;
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
