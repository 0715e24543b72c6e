namespace Plugin.Sdk.Wpf.Enums;

/// <summary>
/// Перехват нажатий клавиш (и сканера штрихкодов) в окне AppRouter
/// </summary>
public enum KeyDownEventHandle
{
    /// <summary>
    /// Всегда, через IDialogNotifyService (обычные окна)
    /// </summary>
    ByFoAlways,

    /// <summary>
    /// Не перехватывать (модальные диалоги)
    /// </summary>
    Ignore
}
