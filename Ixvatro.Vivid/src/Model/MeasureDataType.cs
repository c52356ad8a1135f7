/*
 * Data types a measure may have, from integer and floating kinds to currency, date, string and
 * variant, and three kinds the add-in does not support. Long is zero and so the default.
 */
namespace Ixvatro.Vivid.Model
{
    using System;

    /// <summary>
    /// The allowed datatypes for intrinsic canvas measures.
    /// </summary>
    public enum MeasureDataType
    {
        Long,
        Short,
        Float,
        Double,
        Currency,
        Date,
        Bstr,
        UnsignedShort,
        WideChar,
        Variant,
        UnsignedLong,
        Char,
        NotSupported,
        NotSupported2,
        NotSupported3
    }
}
