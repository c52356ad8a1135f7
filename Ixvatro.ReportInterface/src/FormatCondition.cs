/*
 * Conditional-format contracts: every condition can be moved to the first priority, and icon-set
 * conditions add icon choice, criteria, reversed order and icon-only display.
 */
namespace Ixvatro.ReportInterface
{
    public interface IFormatCondition
    {
        void SetFirstPriority();
    }

    public interface IIconSetCondition : IFormatCondition
    {
        bool ReverseOrder { get; set; }
        bool ShowIconOnly { get; set; }
        IconCriteria IconCriteria { get; }
        IconSet IconSet { get; set; }
    }
}
