/*
 * Bit flags for comparing validation items; None is 0 and ExactCount is 1.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Compare
{
    [Flags]
    public enum ValidationItemComparerOptions
    {
        None = 0,
        ExactCount = 1
    }
}
