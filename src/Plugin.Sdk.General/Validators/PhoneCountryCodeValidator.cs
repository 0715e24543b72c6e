using FluentValidation;
using Plugin.Sdk.Helpers;

namespace Plugin.Sdk.Validators
{
    /// <summary>
    /// Проверяет, что префикс из 1-4 цифр — известный телефонный код страны.
    /// </summary>
    public class PhoneCountryCodeValidator : AbstractValidator<string>
    {
        public PhoneCountryCodeValidator()
        {
            // Accepts one to four digits that PhoneHelper knows as a calling code. For example,
            // "7" and "44" pass the pattern, while "+7" and "12345" fail it.
            RuleFor(item => item)
                .NotEmpty()
                .Matches("^[0-9]{1,4}$")
                .Must(PhoneHelper.IsKnownCallingCode);
        }
    }
}
