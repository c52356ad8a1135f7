/*
 * Stand-in for the ADODB interop enum CursorTypeEnum (ActiveX Data Objects, a COM library that no
 * registry serves): the members the add-in uses, with their documented values.
 */
namespace ADODB
{
    /// <summary>
    /// The types of cursor a recordset opens with.
    /// </summary>
    public enum CursorTypeEnum
    {
        adOpenStatic = 3
    }
}
