/*
 * Holds an Office language-settings object behind the reporting interface; it adds no members of
 * its own, and Initialize throws NotSupportedException.
 */
using M = Microsoft.Office.Core;
using R = Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class LanguageSettings : R.LanguageSettings
    {
        public LanguageSettings(M.LanguageSettings languageSettings)
        {
            _languageSettings = languageSettings;
        }

        public override R.LanguageSettings Initialize(object languageSettings)
        {
            throw new System.NotSupportedException();
        }

        private readonly M.LanguageSettings _languageSettings;
    }
}
