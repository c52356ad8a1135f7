/*
 * Holds an Office language-settings object behind the reporting interface and reads its language
 * ids; Initialize throws NotSupportedException.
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

        public override int GetLanguageId(R.AppLanguageId appLanguageId)
        {
            return _languageSettings.get_LanguageID(EnumMapper.AppLanguageIdToMsoAppLanguageId(appLanguageId));
        }

        private readonly M.LanguageSettings _languageSettings;
    }
}
