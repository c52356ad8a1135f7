/*
 * Folder kinds: measure group, dimension, or display folder.
 */
namespace Ixvatro.Vivid.Dialogs
{
    public enum PteFolderType
    {
        MeasureGroup,
        Dimension,
        DisplayFolder
    }
}
