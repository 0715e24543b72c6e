using System;
using System.Reactive;
using Plugin.Sdk.Wpf.Enums;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Numpad;

/// <summary>
/// Цифровая клавиатура: цифры и два особых символа, не длиннее maxLength; по «ОК» введённое уходит в textValue
/// </summary>
public class NumpadViewModel : DialogViewModelBase
{
    private readonly int _maxLength;
    private string _text;

    public NumpadViewModel(
        IScreen screen,
        string description,
        string initString,
        int maxLength,
        InputPresenterType presenterType,
        Action<string> textValue,
        string specSymLeft,
        string specSymRight) : base(screen)
    {
        _maxLength = maxLength;
        Description = description;
        PresenterType = presenterType;
        SpecSymLeft = specSymLeft;
        SpecSymRight = specSymRight;
        Text = initString ?? string.Empty;

        PressCommand = ReactiveCommand.Create<string>(symbol => Text += symbol);
        BackspaceCommand = ReactiveCommand.Create(() =>
        {
            Text = Text.Substring(0, Math.Max(Text.Length - 1, 0));
        });
        OkCommand = ReactiveCommand.Create(() =>
        {
            textValue(Text);
            Close();
        });
        CancelCommand = ReactiveCommand.Create(Close);
    }

    public string Description { get; }

    public InputPresenterType PresenterType { get; }

    public string SpecSymLeft { get; }

    public string SpecSymRight { get; }

    /// <summary>
    /// Введённое, не длиннее maxLength
    /// </summary>
    public string Text
    {
        get => _text;
        set => this.RaiseAndSetIfChanged(ref _text, Cut(value, _maxLength));
    }

    public ReactiveCommand<string, Unit> PressCommand { get; }

    public ReactiveCommand<Unit, Unit> BackspaceCommand { get; }

    public ReactiveCommand<Unit, Unit> OkCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
}
