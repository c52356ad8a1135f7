/*
 * Stand-in for the ADODB interop enum LockTypeEnum (ActiveX Data Objects, a COM library that no
 * registry serves): the members the add-in uses, with their documented values.
 */
namespace ADODB
{
    /// <summary>
    /// The kinds of locking a recordset uses while records are edited.
    /// </summary>
    public enum LockTypeEnum
    {
        adLockOptimistic = 3
    }
}
