namespace Selrodex.UnifiedClient.Utility.Extensions;

public static class DateTimeExtensions
{
    /// <summary>The last moment of the day of <paramref name="dateTime"/>.</summary>
    public static DateTime EndOfDay(this DateTime dateTime) => dateTime.Date.AddDays(1).AddTicks(-1);
}
