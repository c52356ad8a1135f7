/*
 * Stand-in for Office interop: the language settings of the in-memory Excel, which runs in the
 * machine's user-interface culture.
 */
using System.Globalization;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// The language settings; every language id is that of the current UI culture.
    /// </summary>
    public class OfficeLanguageSettings : LanguageSettings
    {
        public int get_LanguageID(MsoAppLanguageID Id)
        {
            return CultureInfo.CurrentUICulture.LCID;
        }
    }
}
