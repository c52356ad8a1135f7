/*
 * A command that callers can switch on or off through DisableEnable.
 */
namespace Ixvatro.Vivid
{
    using System.Windows.Input;

    public interface IPermissionedCommand : ICommand
    {
        void DisableEnable(bool toggle);
    }
}
