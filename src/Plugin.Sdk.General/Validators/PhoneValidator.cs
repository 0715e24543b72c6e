/*
 * Validates a phone number string: Validate normalizes it to digits, then requires 11 to 13
 * characters and a known calling code whose country allows that length.
 */
using System.Linq;
using FluentValidation;
using Plugin.Sdk.Helpers;

namespace Plugin.Sdk.Validators
{
    public class PhoneValidator : AbstractValidator<string>
    {
        public PhoneValidator()
        {
            RuleFor(item => item)
                .Length(11, 13)
                .NotEmpty()
                .NotNull()
                .Must(CheckRealCountryCode);
        }
        
        ///<inheritdoc/>
        public new FluentValidation.Results.ValidationResult Validate(string context)
        {
            // Declared with new rather than override, so calls made through an AbstractValidator
            // or IValidator reference skip this normalization.
            return base.Validate(context.NormalizePhoneDigits());
        }

        private bool CheckRealCountryCode(string value)
        {
            if (value.Length <= 4)
                return false;

            var validator = new PhoneCountryCodeValidator();
            // Longest prefix first: for "4420…", the prefixes "4420", "442", "44" and "4" are
            // tried in order, and the first one the code validator accepts decides the result.
            for (var i = 4; i >= 1; i--)
            {
                var prefix = value.Substring(0, i);
                if (!validator.Validate(prefix).IsValid)
                    continue;
                
                var country = PhoneHelper.CountriesByPrefixLength.FirstOrDefault(item => item.CallingCode == prefix);
                if (country.CallingCode == null)
                    return false;

                return value.Length <= country.MaxLength;
            }

            return false;
        }
    }
}
