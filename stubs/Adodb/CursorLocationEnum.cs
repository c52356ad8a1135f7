/*
 * Stand-in for the ADODB interop enum CursorLocationEnum (ActiveX Data Objects, a COM library that
 * no registry serves): the members the add-in uses, with their documented values.
 */
namespace ADODB
{
    /// <summary>
    /// The places where a recordset's cursor lives.
    /// </summary>
    public enum CursorLocationEnum
    {
        adUseClient = 3
    }
}
