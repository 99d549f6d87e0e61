// Stand-in for the Cimpress.DataUri package: parses a "data:[<media type>][;base64],<data>" URI.
namespace Cimpress.DataUri;

public class DataUri
{
    private DataUri(string data) => Data = data;

    public string Data { get; }

    public static bool TryParse(string? value, out DataUri dataUri)
    {
        dataUri = null!;
        if (value is null || !value.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            return false;

        int comma = value.IndexOf(',');
        if (comma < 0)
            return false;

        dataUri = new DataUri(value[(comma + 1)..]);
        return true;
    }
}
