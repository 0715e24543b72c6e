/*
 * Works with phone numbers against the country catalog. It strips text to digits, checks calling
 * codes, picks a code for a UI culture's region and finds a country from a number's prefix.
 * GetCountryIso2String relies on CountriesByPrefixLength listing longer codes first.
 */
using System;
using System.Linq;
using System.Globalization;
using Plugin.Sdk.Models;


namespace Plugin.Sdk.Helpers;


public static class PhoneHelper
{
    public static string NormalizePhoneDigits(this string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // Keeps only the characters char.IsDigit accepts, so "+1 (555) 010-0000" becomes
        // "15550100000".
        return new string(value.Where(char.IsDigit).ToArray());
    }

    public static bool IsKnownCallingCode(string callingCode)
    {
        return !string.IsNullOrEmpty(callingCode) &&
               Countries.Any(entry => entry.CallingCode == callingCode);
    }

    public static string GetPhoneCode(CultureInfo uICulture)
    {
        var regionInfo = new RegionInfo(uICulture.Name);
        var country = Countries.FirstOrDefault(item => item.Iso2.Equals(regionInfo.TwoLetterISORegionName, StringComparison.OrdinalIgnoreCase));
        // If the matched entry's calling code is null, "1" is returned.
        return country.CallingCode ?? "1";
    }

    public static CountryPhoneEntry[] Countries { get; } = CountryPhoneCatalog.All;

    /// <summary>
    /// Longer codes come first so the most specific prefix wins. Equal lengths are ordered by code,
    /// then Iso2, ordinally, so countries sharing a code resolve to the first Iso2 alphabetically.
    /// </summary>
    public static CountryPhoneEntry[] CountriesByPrefixLength { get; } = CountryPhoneCatalog.All
        .OrderByDescending(entry => entry.CallingCode.Length)
        .ThenBy(entry => entry.CallingCode, StringComparer.Ordinal)
        .ThenBy(entry => entry.Iso2, StringComparer.Ordinal)
        .ToArray();

    public static string GetCountryIso2String(string phoneNumber)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber))
        {
            return null;
        }

        phoneNumber = phoneNumber.Trim();
        if (phoneNumber.StartsWith("+", StringComparison.Ordinal))
        {
            phoneNumber = phoneNumber.Substring(1).Trim();
        }

        // Only outer whitespace and one leading "+" are removed, so the digits must start the
        // remaining text; "(1) 555" matches nothing and returns null.
        foreach (var CountryItem in CountriesByPrefixLength)
        {
            if (phoneNumber.StartsWith(CountryItem.CallingCode, StringComparison.Ordinal))
            {
                return CountryItem.Iso2;
            }
        }

        return null;
    }
}
