/*
 * Stand-in for the ADODB interop enum FieldAttributeEnum (ActiveX Data Objects, a COM library that
 * no registry serves): the members the add-in uses, with their documented values.
 */
namespace ADODB
{
    /// <summary>
    /// The attributes of fields.
    /// </summary>
    public enum FieldAttributeEnum
    {
        adFldUnspecified = -1,
        adFldIsNullable = 0x20
    }
}
