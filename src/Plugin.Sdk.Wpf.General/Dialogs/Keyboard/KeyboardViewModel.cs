/*
 * Text-entry dialog: Text is kept to at most MaxLength characters, OK passes it to textValue and
 * closes, and Cancel just closes.
 */
using System;
using System.Reactive;
using Plugin.Sdk.Wpf.Enums;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Keyboard;

/// <summary>
/// Ввод текста не длиннее maxLength; по «ОК» введённое уходит в textValue
/// </summary>
public class KeyboardViewModel : DialogViewModelBase
{
    private string _text;

    public KeyboardViewModel(
        IScreen screen,
        string description,
        string initString,
        int maxLength,
        InputPresenterType presenterType,
        Action<string> textValue) : base(screen)
    {
        MaxLength = maxLength;
        Description = description;
        PresenterType = presenterType;
        // MaxLength is set before Text because the Text setter reads it. A null initial string
        // becomes empty, and a longer one is truncated.
        Text = initString ?? string.Empty;

        OkCommand = ReactiveCommand.Create(() =>
        {
            textValue(Text);
            Close();
        });
        // Cancel never calls textValue, so the caller keeps whatever value it had.
        CancelCommand = ReactiveCommand.Create(Close);
    }

    public string Description { get; }

    public int MaxLength { get; }

    public InputPresenterType PresenterType { get; }

    /// <summary>
    /// Введённое, не длиннее maxLength
    /// </summary>
    public string Text
    {
        get => _text;
        // Example: with MaxLength 4, the value "12345" is stored as "1234"; change notification
        // fires only when the stored value differs.
        set => this.RaiseAndSetIfChanged(ref _text, Cut(value, MaxLength));
    }

    public ReactiveCommand<Unit, Unit> OkCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
}
