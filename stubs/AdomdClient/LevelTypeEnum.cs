/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the type of a level, with the
 * MDLEVEL_TYPE numbers of the LEVEL_TYPE column.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// The type of a level.
    /// </summary>
    public enum LevelTypeEnum
    {
        Regular = 0x0000,
        All = 0x0001,
        Calculated = 0x0002,
        Time = 0x0004,
        Reserved1 = 0x0008,
        TimeYears = 0x0014,
        TimeHalfYears = 0x0024,
        TimeQuarters = 0x0044,
        TimeMonths = 0x0084,
        TimeWeeks = 0x0104,
        TimeDays = 0x0204,
        TimeHours = 0x0304,
        TimeMinutes = 0x0404,
        /// <summary>
        /// This stub lacks ADOMD.NET's TimeSeconds (0x0804) and GeoCounty (0x2005), so a cube file
        /// naming either level type makes Hierarchy's Enum.Parse throw.
        /// </summary>
        TimeUndefined = 0x1004,
        OrgUnit = 0x1011,
        BomResource = 0x1012,
        Quantitative = 0x1013,
        Account = 0x1014,
        Scenario = 0x1015,
        Utility = 0x1016,
        Customer = 0x1021,
        CustomerGroup = 0x1022,
        CustomerHousehold = 0x1023,
        Product = 0x1031,
        ProductGroup = 0x1032,
        Person = 0x1041,
        Company = 0x1042,
        CurrencySource = 0x1051,
        CurrencyDestination = 0x1052,
        Channel = 0x1061,
        Representative = 0x1062,
        Promotion = 0x1071,
        GeoContinent = 0x2001,
        GeoRegion = 0x2002,
        GeoCountry = 0x2003,
        GeoStateOrProvince = 0x2004,
        GeoCity = 0x2006,
        GeoPostalCode = 0x2007,
        GeoPoint = 0x2008
    }
}
