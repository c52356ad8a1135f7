/*
 * Wraps an interop calculated member, exposing deletion and read-only access to its formula, name
 * and type. The type is mapped to the report-level enum through EnumMapper. Every getter throws
 * ArgumentException when no member was supplied, while Delete silently does nothing. Initialize is
 * unsupported, so the wrapped member is fixed at construction.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class CalculatedMember : Ixvatro.ReportInterface.CalculatedMember
    {
        private readonly Microsoft.Office.Interop.Excel.CalculatedMember _calculatedMember;

        public CalculatedMember(Microsoft.Office.Interop.Excel.CalculatedMember calculatedMember)
        {
            _calculatedMember = calculatedMember;
        }

        public override Ixvatro.ReportInterface.CalculatedMember Initialize(object calculatedMember)
        {
            throw new NotSupportedException();
        }

        public override void Delete()
        {
            // After this call the wrapper still holds the deleted interop member, and nothing here
            // stops later reads through it.
            if (_calculatedMember != null) _calculatedMember.Delete();
        }

        public override string Formula
        {
            // string
            get
            {
                if (_calculatedMember == null) throw new ArgumentException("CalculatedMember");
                return _calculatedMember.Formula;
            }
        }

        public override string Name
        {
            // string
            get
            {
                if (_calculatedMember == null) throw new ArgumentException("CalculatedMember");
                return _calculatedMember.Name;
            }
        }

        public override Ixvatro.ReportInterface.CalculatedMemberType Type
        {
            // XlCalculatedMemberType
            get
            {
                if (_calculatedMember == null) throw new ArgumentException("CalculatedMember");
                return
                    EnumMapper.XlCalculatedMemberTypeToCalculatedMemberType(_calculatedMember.Type);
            }
        }
    }
}
