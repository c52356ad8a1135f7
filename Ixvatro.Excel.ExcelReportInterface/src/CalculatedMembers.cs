/*
 * Wraps an Excel pivot CalculatedMembers collection: Count and Add throw ArgumentException when no
 * collection was given, while enumeration just yields nothing. Each added or enumerated member
 * comes back wrapped in CalculatedMember. Add turns off the application's alerts for the call and
 * restores the previous setting in finally, even if Excel rejects the formula.
 */
using System;
using System.Collections;
using Ixvatro.ReportInterface;
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class CalculatedMembers : ReportInterface.CalculatedMembers
    {
        private readonly Microsoft.Office.Interop.Excel.CalculatedMembers _calculatedMembers;

        public CalculatedMembers(Microsoft.Office.Interop.Excel.CalculatedMembers calculatedMembers)
        {
            _calculatedMembers = calculatedMembers;
        }

        public override ReportInterface.CalculatedMembers Initialize(object calculatedMembers)
        {
            throw new NotSupportedException();
        }

        public override int Count
        {
            get
            {
                if (_calculatedMembers == null)
                    throw new ArgumentException(@"CalculatedMembers");
                return _calculatedMembers.Count;
            }
        }

        public override ReportInterface.CalculatedMember this[int index]
        {
            get
            {
                if (_calculatedMembers == null)
                    throw new ArgumentException(@"CalculatedMembers");
                return new CalculatedMember(_calculatedMembers[index]);
            }
        }

        public override ReportInterface.CalculatedMember this[string index]
        {
            get
            {
                if (_calculatedMembers == null)
                    throw new ArgumentException(@"CalculatedMembers");
                return new CalculatedMember(_calculatedMembers[index]);
            }
        }

        public override ReportInterface.CalculatedMember Add(
            string name, 
            string formula,
            object solveOrder, 
            CalculatedMemberType? type)
        {
            if (_calculatedMembers == null)
                throw new ArgumentException(@"CalculatedMembers");

            // Saved first so the finally block restores the caller's setting rather than forcing
            // alerts back on.
            var initialState = _calculatedMembers.Application.DisplayAlerts;
            _calculatedMembers.Application.DisplayAlerts = false;
            CalculatedMember ret;
            try
            {
                // A null solveOrder or type becomes Type.Missing, so Excel treats that optional
                // argument as omitted; the call is bound at run time through dynamic.
                ret = new CalculatedMember(((dynamic)_calculatedMembers).Add(name, formula, solveOrder ?? Type.Missing,
                                                 type ?? Type.Missing));
            }
            finally
            {
                _calculatedMembers.Application.DisplayAlerts = initialState;
            }
            return ret;
        }

        public override IEnumerator GetEnumerator()
        {
            if (_calculatedMembers == null)
                yield break;

            foreach (Microsoft.Office.Interop.Excel.CalculatedMember calc in _calculatedMembers)
            {
                yield return new CalculatedMember(calc);
            }
        }
    }
}
