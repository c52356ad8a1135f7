/*
 * Date granularities: year, month or day.
 */
namespace Ixvatro.Vivid.Utility
{
    public enum DateType
    {
        Year,
        Month,
        Day
    }
}
