/*
 * Checks that a card number string is not empty and is exactly 10 characters long.
 */
using FluentValidation;
using FluentValidation.Results;

namespace Plugin.Sdk.Wpf.Validators;

public class CardNumberValidator : AbstractValidator<string>
{
    public CardNumberValidator()
    {
        RuleFor(item => item)
            .NotEmpty().Length(10).NotNull();
    }

    public ValidationResult Validate(string context)
    {
        // Null becomes an empty string, so it fails the NotEmpty rule and gets a normal result.
        context ??= string.Empty;
        return base.Validate(context);
    }
}
