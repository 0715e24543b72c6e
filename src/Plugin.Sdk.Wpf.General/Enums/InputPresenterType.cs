namespace Plugin.Sdk.Wpf.Enums;

/// <summary>
/// Как показывать вводимый текст в диалогах ввода
/// </summary>
public enum InputPresenterType
{
    /// <summary>
    /// Как есть
    /// </summary>
    None
}
