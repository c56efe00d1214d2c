/*
 * Time ranges that results can be filtered by, from any time to past year.
 */
namespace FindMyFiles.Model.Enums
{
    public enum DateFilter
    {
        AnyTime,
        PastHour,
        Today,
        Yesterday,
        PastWeek,
        PastMonth,
        PastYear,
    }
}
