/*
 * Two states for text: with brackets or without brackets.
 */
namespace Ixvatro.Vivid.Utility
{
    using System.Runtime;

    public enum BracketState
    {
        Brackets,
        NoBrackets
    }
}
