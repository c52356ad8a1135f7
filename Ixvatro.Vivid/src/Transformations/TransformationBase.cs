/*
 * Pairs two delegates for a pivot table transformation. Transform takes source and destination
 * managers plus two strings and returns success, the same shape as CrossDrill.DoCrossDrill.
 * CanTransform takes one manager and two strings.
 */
using System;

namespace Ixvatro.Vivid.Transformations
{
    public class TransformationBase
    {
        public Func<PivotTableManager, PivotTableManager, string, string, bool> Transform { get; set; }

        public Func<PivotTableManager, string, string, bool> CanTransform { get; set; }

        public TransformationBase(
            Func<PivotTableManager, PivotTableManager, string, string, bool> transform,
            Func<PivotTableManager, string, string, bool> canTransform)
        {
            Transform = transform;
            CanTransform = canTransform;
        }
    }
}
