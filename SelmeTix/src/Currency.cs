/*
 * Maps three-letter ISO currency codes to the regions that use them, built once by the static
 * constructor from the runtime's specific cultures. GetRegionsForIsoCode is the throwing lookup
 * that GetCurrencySymbol builds on, and IsValidIsoCode answers the same question without
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelmeTix
{
    public static class Currency
    {
        /// <summary>
        /// Keys compare ignoring case, so "usd" and "USD" find the same group.
        /// </summary>
        private static readonly Dictionary<string, IGrouping<string, RegionInfo>> m_isoCodeMap;

        static Currency()
        {
            m_isoCodeMap = new Dictionary<string, IGrouping<string, RegionInfo>>(StringComparer.OrdinalIgnoreCase);

            foreach (var group in CultureInfo.GetCultures(CultureTypes.AllCultures).Where(c => !c.IsNeutralCulture)
                    .Select(culture =>
                    {
                        try
                        {
                            // Cultures that cannot produce a RegionInfo throw here, become null
                            // and are dropped by the next filter.
                            return new RegionInfo(culture.LCID);
                        }
                        catch
                        {
                            return null;
                        }
                    }).Where(ri => ri != null).GroupBy(ri => ri.ISOCurrencySymbol))
                m_isoCodeMap[group.Key] = group;
        }

        public static IGrouping<string, RegionInfo> GetRegionsForIsoCode(string isoCode)
        {
            if (isoCode == null)
                throw new ArgumentNullException("isoCode");

            if (isoCode.Length != 3)
                throw new FormatException("ISO codes must be 3 characters.");

            if (!m_isoCodeMap.TryGetValue(isoCode, out IGrouping<string, RegionInfo> regionInfo))
                throw new ArgumentException("Invalid ISO code.");

            return regionInfo;
        }

        public static string GetCurrencySymbol(string isoCode)
        {
            // GroupBy never yields an empty group, so First always finds a region, and the symbol
            // comes from whichever region was enumerated first.
            return GetRegionsForIsoCode(isoCode).First().CurrencySymbol;
        }

    public static bool IsValidIsoCode(string isoCode)
    {
        if(isoCode == null || isoCode.Length != 3)
            return false;
        
        return m_isoCodeMap.ContainsKey(isoCode);
    }
        
}
}
