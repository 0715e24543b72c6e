/*
 * Checks that CardNumberValidator accepts a ten-character value and rejects empty, null,
 * nine-character and eleven-character input, so both bounds around ten are covered.
 */
using Plugin.Sdk.Wpf.Validators;
using Xunit;

namespace Plugin.Sdk.Tests.Wpf
{
    public class CardNumberValidatorTests
    {
        [Fact]
        public void AcceptsTenCharacters_RefusesEmptyNullAndOtherLengths()
        {
            var validator = new CardNumberValidator();

            Assert.True(validator.Validate("1234567890").IsValid);
            Assert.False(validator.Validate(string.Empty).IsValid);
            // The cast gives null the string type, so the call is made with a string argument.
            Assert.False(validator.Validate((string)null).IsValid);
            Assert.False(validator.Validate("123456789").IsValid);
            Assert.False(validator.Validate("12345678901").IsValid);
        }
    }
}
