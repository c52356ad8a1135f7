/*
 * Aggregation kinds of a measure: sum, count, min, max, average, variance, standard deviation,
 * Calculated, and Unknown.
 */
using System.Windows;

namespace Ixvatro.Vivid.Model
{
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.DataContracts;

    public enum AggregationType
    {
        Sum,
        Count,
        Min,
        Max,
        Avg,
        Var,
        Stdev,
        Calculated,
        Unknown
    }
}
