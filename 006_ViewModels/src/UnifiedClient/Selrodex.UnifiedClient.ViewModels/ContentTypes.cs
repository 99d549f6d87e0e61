using System.Collections.Generic;
using System.Linq;

namespace Selrodex.UnifiedClient.ViewModels
{
    public static class ContentTypes
    {
        public const string Pdf = "application/pdf";
        public const string Text = "text/plain";
        public const string OpenXmlWord = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        public const string Word = "application/msword";
        public const string Powerpoint = "application/vnd.ms-powerpoint";
        public const string OpenXmlPowerpointSlideshow = "application/vnd.openxmlformats-officedocument.presentationml.slideshow";
        public const string OpenXmlPowerpointPresentation = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
        public const string OpenXmlExcel = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        /// <summary>
        /// List of all file types that can be loaded
        /// </summary>
        public static readonly IReadOnlyCollection<string> AcceptableFileTypes =
        [
            "image/*",
            "video/*",
            "application/pdf",
            "text/plain",
            "application/msword",
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            "application/vnd.ms-powerpoint",
            "application/vnd.openxmlformats-officedocument.presentationml.slideshow",
            "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
        ];

        /// <summary>
        /// Checks to see if the given <paramref name="fileType"/> can be loaded from the system
        /// </summary>
        public static bool IsValidFileType(string fileType)
        {
            return AcceptableFileTypes.Any(acceptableType =>
            {
                if (acceptableType.EndsWith("/*"))
                {
                    var compareToMediaType = acceptableType.Substring(0, acceptableType.Length - 1);

                    // A null fileType throws here, because the first entry in the list is a
                    // wildcard.
                    return fileType.StartsWith(compareToMediaType, System.StringComparison.OrdinalIgnoreCase);
                }

                // The comparison needs the whole string to match, so "Application/PDF" passes but
                // "text/plain; charset=utf-8" does not equal "text/plain" and is rejected.
                return string.Equals(fileType, acceptableType, System.StringComparison.OrdinalIgnoreCase);
            });
        }
    }
}
