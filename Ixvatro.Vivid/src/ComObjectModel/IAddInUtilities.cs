/*
 * Dual COM interface that exposes DoSomething to both early-bound and late-bound clients.
 */
namespace Ixvatro.Vivid.ComObjectModel
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAddInUtilities
    {
        void DoSomething();
    }
}
