using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.Sdk.Wpf.Interfaces;

/// <summary>
/// Нажатия клавиш и отсканированные штрихкоды в окнах плагина
/// </summary>
public interface IDialogNotifyService
{
    /// <summary>
    /// Нажатия клавиш в окне
    /// </summary>
    IObservable<KeyEventArgs> KeyDown { get; }

    /// <summary>
    /// Отсканированные штрихкоды (raw input сканера и ввод «клавиатурой»)
    /// </summary>
    IObservable<string> BarcodeScanned { get; }

    /// <summary>
    /// Штрихкод, который сейчас публикуется
    /// </summary>
    string BarcodeCode { get; set; }

    /// <summary>
    /// Слушать нажатия и сканер в окне, пока результат не освобождён
    /// </summary>
    IDisposable CreateKeyDownEvent(Window window);

    /// <summary>
    /// Слушать нажатия и сканер в окне элемента, пока он загружен и результат не освобождён
    /// </summary>
    IDisposable CreateKeyDownEvent(UserControl control);
}
