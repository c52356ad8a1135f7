/*
 * Lets Tag, Role, Organization and Visualizer share their button image bytes.
 */
namespace Ixvatro.Vivid.DataContracts
{
    public interface IButtonImageContainer
    {
        byte[] ButtonImage { get; set; }
    }
}
