/*
 * Lets an object hold, and replace, the WpfHost that owns it.
 */
using System.Windows;

namespace Ixvatro.Vivid
{
    using System.Windows.Controls;

    public interface IOwnerForm
    {
        WpfHost OwnerForm { get; set; }
    }
}
