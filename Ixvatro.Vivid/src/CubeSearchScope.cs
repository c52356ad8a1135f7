/*
 * Where a cube search looks: the field list or the dimension data.
 */
namespace Ixvatro.Vivid
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    public enum CubeSearchScope
    {
        FieldList,
        DimensionData
    }
}
