/*
 * Level types the cache records, covering time granularities, geography, customers, products,
 * currency, organisation and more. Values follow declaration order from Account at zero, so
 * reordering or inserting members changes any stored or compared numbers.
 */
namespace Ixvatro.Vivid.Model
{
    /// <summary>
    /// The types of levels which are cached.
    /// </summary>
    public enum LevelType
    {
        Account,
        All,
        BomResource,
        Calculated,
        Channel,
        Company,
        CurrencyDestination,
        CurrencySource,
        Customer,
        CustomerGroup,
        CustomerHousehold,
        GeoCity,
        GeoContinent,
        GeoCountry,
        GeoPoint,
        GeoPostalCode,
        GeoRegion,
        GeoStateOrProvince,
        OrgUnit,
        Person,
        Product,
        ProductGroup,
        Promotion,
        Quantitative,
        Regular,
        Representative,
        Reserved1,
        Scenario,
        Time,
        TimeDays,
        TimeHalfYears,
        TimeHours,
        TimeMinutes,
        TimeMonths,
        TimeQuarters,
        TimeUndefined,
        TimeWeeks,
        TimeYears,
        Utility
    }
}
