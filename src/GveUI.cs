/// <summary>
/// Number and time formats shown in the UI; IntToUI also serves as an extension method on int.
/// </summary>
public static class GveUI
{
    /// <summary>
    /// Whole numbers with digit grouping in the player's culture, e.g. 12500 as "12,500".
    /// </summary>
    public static string IntToUI(this int value)
    {
        return value.ToString("N0");
    }

    /// <summary>
    /// Minutes and seconds, e.g. 75300 ms as "1:15"; negative times show as "0:00".
    /// </summary>
    public static string TimeMsToMinutesSeconds(long ms)
    {
        long seconds = System.Math.Max(ms, 0) / 1000;
        return (seconds / 60) + ":" + (seconds % 60).ToString("00");
    }
}
