/*
 * Which name of a tree item a group's filter text is matched against.
 */
namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    /// <summary>
    /// The name a filter matches.
    /// </summary>
    public enum FilterType
    {
        Name,
        ScopedName
    }
}
