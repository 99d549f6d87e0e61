/*
 * Small static helpers. They run an action while turning any exception into a false result, make
 * data: URLs whose media type comes from the image's first bytes, cut build metadata off version
 * strings, and resize images with ImageSharp into JPEG bytes.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;

namespace Selrodex.UnifiedClient.Utility.Helpers;

public static class Helpers
{
    /// <summary>Runs <paramref name="action"/> and tells whether it finished without an exception.</summary>
    /// <param name="onError">Called with the exception, if any.</param>
    public static bool Try(Action action, Action<Exception>? onError = null)
    {
        try
        {
            action();
            return true;
        }
        catch (Exception ex)
        {
            // Every exception is caught, so the caller learns of a failure only through the return
            // value and onError.
            onError?.Invoke(ex);
            return false;
        }
    }

    /// <summary>A data: URL for image bytes, with the media type read from the bytes.</summary>
    public static string ImageByteArrayToDataUrl(byte[] imageBytes)
    {
        return $"data:{GetImageMediaType(imageBytes)};base64,{Convert.ToBase64String(imageBytes)}";
    }

    /// <summary>A version without its build metadata ("1.2.3+abc" gives "1.2.3").</summary>
    public static string RemoveVersionSuffix(this string? version)
    {
        if (string.IsNullOrEmpty(version))
        {
            return string.Empty;
        }

        var plus = version.IndexOf('+');
        return plus >= 0 ? version[..plus] : version;
    }

    /// <summary>Resizes an image to fit in <paramref name="maxWidth"/> by <paramref name="maxHeight"/>, keeping its proportions, and encodes it as JPEG.</summary>
    public static byte[] ResizeImageData(byte[] imageData, int maxWidth, int maxHeight, int quality, ScaleType scaleType)
    {
        using var image = Image.Load(imageData);

        // The smaller ratio makes both sides fit: 4000x3000 into 800x800 gives 0.2 and about 0.27,
        // so the scale is 0.2 and the result is 800x600.
        var scale = Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height);
        // ScaleDown never enlarges and ScaleUp never shrinks; ScaleBoth keeps the computed scale.
        if ((scale < 1 && scaleType == ScaleType.ScaleUp) || (scale > 1 && scaleType == ScaleType.ScaleDown))
        {
            scale = 1;
        }

        if (scale != 1)
        {
            // Each side is kept at least one pixel: 1000x2 at scale 0.1 would round its height to
            // 0, so it becomes 100x1.
            image.Mutate(x => x.Resize(Math.Max(1, (int)Math.Round(image.Width * scale)), Math.Max(1, (int)Math.Round(image.Height * scale))));
        }

        using var output = new MemoryStream();
        // Encoded as JPEG even when the size is unchanged; quality outside 1 to 100 is clamped.
        image.Save(output, new JpegEncoder { Quality = Math.Clamp(quality, 1, 100) });
        return output.ToArray();
    }

    private static string GetImageMediaType(byte[] bytes)
    {
        // Signatures are checked in order, each after a length check, so short arrays never index
        // past their end.
        if (bytes.Length >= 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47)
        {
            return "image/png";
        }

        if (bytes.Length >= 3 && bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46)
        {
            return "image/gif";
        }

        if (bytes.Length >= 12 && bytes[0] == 0x52 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x46 &&
            bytes[8] == 0x57 && bytes[9] == 0x45 && bytes[10] == 0x42 && bytes[11] == 0x50)
        {
            return "image/webp";
        }

        if (bytes.Length >= 2 && bytes[0] == 0x42 && bytes[1] == 0x4D)
        {
            return "image/bmp";
        }

        // Up to the first 256 bytes are read as text to look for an SVG or XML opening; anything
        // unmatched is reported as JPEG.
        var head = System.Text.Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 256)).TrimStart();
        if (head.StartsWith("<svg", StringComparison.OrdinalIgnoreCase) || head.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase))
        {
            return "image/svg+xml";
        }

        return "image/jpeg";
    }
}
