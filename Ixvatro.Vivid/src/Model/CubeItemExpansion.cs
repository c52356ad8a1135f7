/*
 * Expansion commands for cube items: expand all or collapse all.
 */
using System.Windows;

namespace Ixvatro.Vivid.Model
{
    using Microsoft.Office.Core;
    using Ixvatro.Vivid.DataContracts;

    public enum CubeItemExpansion
    {
        ExpandAll,
        CollapseAll
    }
}
