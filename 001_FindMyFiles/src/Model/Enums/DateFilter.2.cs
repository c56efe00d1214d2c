namespace FindMyFiles.Model.Enums
{
    /// <summary>
    /// Values follow declaration order from 0. An unset field is AnyTime.
    /// </summary>
    public enum DateFilter
    {
        AnyTime,
        PastHour,
        Today,
        Yesterday,
        PastWeek,
        PastMonth,
        PastYear
    }
}
