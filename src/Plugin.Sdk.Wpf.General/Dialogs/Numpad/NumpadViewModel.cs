/*
 * Numeric keypad built on the text-entry dialog: keys append to Text and Backspace removes the
 * last character. OK, Cancel, MaxLength truncation and textValue all come from the base.
 */
using System;
using System.Reactive;
using Plugin.Sdk.Wpf.Dialogs.Keyboard;
using Plugin.Sdk.Wpf.Enums;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Numpad;

/// <summary>
/// Цифровая клавиатура: цифры и два особых символа, не длиннее maxLength; по «ОК» введённое уходит в textValue
/// </summary>
public class NumpadViewModel : KeyboardViewModel
{
    public NumpadViewModel(
        IScreen screen,
        string description,
        string initString,
        int maxLength,
        InputPresenterType presenterType,
        Action<string> textValue,
        string specSymLeft,
        string specSymRight) : base(screen, description, initString, maxLength, presenterType, textValue)
    {
        SpecSymLeft = specSymLeft;
        SpecSymRight = specSymRight;

        // Appending goes through the Text setter, so extra presses are cut off: with MaxLength 3
        // and Text "12", pressing "3" then "4" leaves "123".
        PressCommand = ReactiveCommand.Create<string>(symbol => Text += symbol);
        BackspaceCommand = ReactiveCommand.Create(() =>
        {
            // Math.Max keeps the length at zero, so Backspace on empty text leaves it empty rather
            // than throwing.
            Text = Text.Substring(0, Math.Max(Text.Length - 1, 0));
        });
    }

    public string SpecSymLeft { get; }

    public string SpecSymRight { get; }

    public ReactiveCommand<string, Unit> PressCommand { get; }

    public ReactiveCommand<Unit, Unit> BackspaceCommand { get; }
}
