/*
 * How many of an item's children are in the list: all, none, some, or Unknown.
 */
using System.Windows;

namespace Ixvatro.Vivid.Dialogs
{
    using System.Windows.Threading;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Collections;

    using Ixvatro.Vivid.DataContracts;
    using Ixvatro.Vivid.Model;

    public enum ChildState
    {
        AllInList,
        NoneInList,
        SomeInList,
        Unknown
    }
}
