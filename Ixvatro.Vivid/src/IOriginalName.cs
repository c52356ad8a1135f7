/*
 * Lets an object carry a readable and writable OriginalName string.
 */
namespace Ixvatro.Vivid
{
    using System.Windows;

    public interface IOriginalName
    {
        string OriginalName { get; set; }
    }
}
