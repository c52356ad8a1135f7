/*
 * Combinable bit flags that relax a node comparison; each is a distinct power of two, so
 * IgnoreNameDifferences | IgnoreStringDifferences is 12.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Compare
{
    [Flags]
    public enum AstComparerOptions
    {
        None = 0,
        IgnoreNonFrameworkProperties = 1,
        IgnoreExternalReferences = 2,
        IgnoreNameDifferences = 4,
        IgnoreStringDifferences = 8,
        IgnoreStringWhiteSpaceDifferences = 16
    }
}
