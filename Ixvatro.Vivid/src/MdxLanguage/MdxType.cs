/*
 * MDX expression types, such as member, set, tuple, number or empty.
 */
namespace Ixvatro.Vivid.MdxLanguage
{
    using System;

    internal enum MdxType
    {
        Member,
        Hierarchy,
        String,
        Set,
        Number,
        Empty,
        Level,
        Tuple,
        Dimension
    }
}
