/*
 * Stand-in for the ADODB interop enum DataTypeEnum (ActiveX Data Objects, a COM library that no
 * registry serves): the members the add-in uses, with their documented values.
 */
namespace ADODB
{
    /// <summary>
    /// The data types of fields.
    /// </summary>
    public enum DataTypeEnum
    {
        adSmallInt = 2,
        adInteger = 3,
        adSingle = 4,
        adDouble = 5,
        adCurrency = 6,
        adDate = 7,
        adBoolean = 11,
        adTinyInt = 16,
        adUnsignedTinyInt = 17,
        adUnsignedSmallInt = 18,
        adUnsignedInt = 19,
        adBigInt = 20,
        adUnsignedBigInt = 21,
        adChar = 129,
        adVarWChar = 202
    }
}
