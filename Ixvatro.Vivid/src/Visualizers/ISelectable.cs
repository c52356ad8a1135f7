/*
 * Lets an object raise a Select event that subscribers can react to.
 */
namespace Ixvatro.Vivid.Visualizers
{
    using System;

    public interface ISelectable
    {
        event EventHandler Select;
    }
}
