/*
 * Contract for add-ins that are started through an AddInInitialize call.
 */
namespace Ixvatro.Vivid.VividAddIns
{
    public interface IVividAddIn
    {
        void AddInInitialize();
    }
}
