/*
 * An immutable value that pairs a calling code and an Iso2 code with a maximum length, set only
 * through the constructor.
 */
namespace Plugin.Sdk.Models;

public readonly struct CountryPhoneEntry
{
    public CountryPhoneEntry(string callingCode, string iso2, int maxLength)
    {
        CallingCode = callingCode;
        Iso2 = iso2;
        MaxLength = maxLength;
    }

    public string CallingCode { get; }
    public string Iso2 { get; }
    public int MaxLength { get; }
}
