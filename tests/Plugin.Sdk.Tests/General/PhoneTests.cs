/*
 * Checks phone validation against known country codes and lengths, and PhoneHelper lookups from a
 * number to its country and from a culture to its dialling code.
 */
using System.Globalization;
using Plugin.Sdk.Helpers;
using Plugin.Sdk.Validators;
using Xunit;

namespace Plugin.Sdk.Tests.General
{
    public class PhoneTests
    {
        [Theory]
        [InlineData("+7 (999) 123-45-67", true)]
        [InlineData("+1 212 555 0100", true)]
        [InlineData("+49 30 12345678", true)]
        [InlineData("+999 1234 5678", false)]       // неизвестный код страны
        [InlineData("+7 999 123 45 678", false)]    // длиннее, чем допускает страна
        [InlineData("", false)]
        [InlineData(null, false)]
        public void PhoneValidator_ChecksCountryAndLength(string phone, bool valid)
        {
            Assert.Equal(valid, new PhoneValidator().Validate(phone).IsValid);
        }

        [Fact]
        public void PhoneHelper_FindsCountryByLongestCode_AndCodeByCulture()
        {
            // The longest matching code wins: 1242 picks BS over the shorter 1. A number without a
            // plus is matched too, and blank input gives null.
            Assert.Equal("BS", PhoneHelper.GetCountryIso2String("+12425550100"));
            Assert.Equal("GB", PhoneHelper.GetCountryIso2String("447911123456"));
            Assert.Null(PhoneHelper.GetCountryIso2String(" "));

            Assert.Equal("7", PhoneHelper.GetPhoneCode(new CultureInfo("ru-RU")));
            Assert.Equal("49", PhoneHelper.GetPhoneCode(new CultureInfo("de-DE")));
            Assert.Equal("1", PhoneHelper.GetPhoneCode(new CultureInfo("fo-FO")));
        }
    }
}
