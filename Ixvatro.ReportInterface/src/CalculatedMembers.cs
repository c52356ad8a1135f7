/*
 * Enumerable calculated members of a pivot table, counted and read by position or by name. Add
 * creates a member from a name and a formula.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
    public abstract class CalculatedMembers : IEnumerable
    {
        public abstract CalculatedMembers Initialize(object calculatedMembers);
        public abstract int Count
        {
            get;
        }

        /// <summary>
        /// solveOrder is an untyped optional value and type is a nullable CalculatedMemberType, so
        /// both can be omitted.
        /// </summary>
        public abstract CalculatedMember Add([System.Runtime.InteropServices.In] string name, [System.Runtime.InteropServices.In] string formula, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional] object solveOrder, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional] CalculatedMemberType? type);
        public abstract CalculatedMember this[int index]
        {
            get;
        }

        public abstract CalculatedMember this[string index]
        {
            get;
        }

        public abstract IEnumerator GetEnumerator();
    }
}
