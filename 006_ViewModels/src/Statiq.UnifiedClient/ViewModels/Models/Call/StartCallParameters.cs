/*
 * Carries the callee ids and a video flag for starting a call, built from one id, a list, or a
 * separated string, with IsValid checking the result.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public class StartCallParameters
{
    public List<string> CalleeIds { get; }
    public bool WithVideo { get; }

    public StartCallParameters()
    {
        CalleeIds = new List<string>();
        WithVideo = false;
    }

    public StartCallParameters(string calleeId, bool withVideo)
    {
        CalleeIds = new List<string> { calleeId };
        WithVideo = withVideo;
    }

    public StartCallParameters(List<string> calleeIds, bool withVideo)
    {
        // The caller's list is stored as given, not copied, so later changes to that list show up
        // here.
        CalleeIds = calleeIds;
        WithVideo = withVideo;
    }

    public static StartCallParameters FromStrings(string calleeIdsString, bool withVideo)
    {
        string[] splitChars = { ",", " " };
        // For example, "a, b,,c" yields ["a","b","c"], because repeated separators leave empty
        // entries that are dropped; an empty string yields an empty list.
        string[] parsedIds = calleeIdsString.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);

        List<string> ids = new List<string>();
        for (int i = 0; i < parsedIds.Length; i++)
        {
            ids.Add(parsedIds[i]);
        }

        return new StartCallParameters(ids, withVideo);
    }

    public bool IsValid()
    {
        if (CalleeIds.Count > 0)
        {
            // Null or empty ids can only arrive through the constructors, since the string parser
            // already drops empty entries.
            return !(CalleeIds.Any(string.IsNullOrEmpty));
        }
        return false;
    }
}
