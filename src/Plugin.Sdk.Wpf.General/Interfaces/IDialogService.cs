using System;
using System.Collections.Generic;
using Autofac;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Models;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Interfaces;

/// <summary>
/// Окна и диалоги плагина: окно AppRouter с моделью представления внутри
/// </summary>
public interface IDialogService
{
    #region Properties

    /// <summary>
    /// Контейнер, из которого создаются окна и модели представлений
    /// </summary>
    IContainer Container { get; }

    #endregion

    #region Navigate <IRoutableViewModel>

    /// <summary>
    /// Создать модель представления (с параметрами и экраном) и перейти к ней в маршрутизаторе экрана
    /// </summary>
    T Navigate<T>(IScreen screen, params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Создать модель представления (с параметрами и маршрутизатором) и перейти к ней
    /// </summary>
    T Navigate<T>(RoutingState router, params NamedParameter[] parameters) where T : IRoutableViewModel;

    #endregion

    #region ShowDialog

    /// <summary>
    /// Показать модальное окно с моделью представления, привязанное к iikoFront
    /// </summary>
    void ShowDialog<T>(params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Показать модальное окно с моделью представления и настройками окна, привязанное к iikoFront
    /// </summary>
    void ShowDialog<T>(AppRouterOptions options, params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Показать модальное окно с моделью представления на мониторе (null — монитор iikoFront)
    /// </summary>
    void ShowDialog<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Показать модальное окно с моделью представления и настройками окна на мониторе (null — монитор iikoFront)
    /// </summary>
    void ShowDialog<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, AppRouterOptions options, params NamedParameter[] parameters) where T : IRoutableViewModel;

    #endregion

    #region Show

    /// <summary>
    /// Показать окно с моделью представления, привязанное к iikoFront; вернуть модель
    /// </summary>
    T Show<T>(params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Показать окно с моделью представления и настройками окна, привязанное к iikoFront; вернуть модель
    /// </summary>
    T Show<T>(AppRouterOptions options, params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Показать окно с моделью представления на мониторе (null — монитор iikoFront); вернуть модель
    /// </summary>
    T Show<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel;

    /// <summary>
    /// Показать окно с моделью представления и настройками окна на мониторе (null — монитор iikoFront); вернуть модель
    /// </summary>
    T Show<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, AppRouterOptions options, params NamedParameter[] parameters) where T : IRoutableViewModel;

    #endregion

    #region Dialogs

    /// <summary>
    /// Цифровая клавиатура; возвращает введённое (или initString, если ввод отменён)
    /// </summary>
    string ShowNumpad(
        string description = "Введите цифры",
        string initString = null,
        int maxLength = int.MaxValue,
        InputPresenterType presenterType = InputPresenterType.None,
        string specSymLeft = null,
        string specSymRight = null);

    /// <summary>
    /// Ввод текста; возвращает введённое (или initString, если ввод отменён)
    /// </summary>
    string ShowKeyboard(
        string description = "Введите текст",
        string initString = null,
        int maxLength = int.MaxValue,
        InputPresenterType presenterType = InputPresenterType.None);

    /// <summary>
    /// Сообщение с одной кнопкой
    /// </summary>
    void ShowNotification(
        string title,
        string description,
        string continueButtonText);

    /// <summary>
    /// Вопрос «да/нет»; возвращает true, если нажато «да»
    /// </summary>
    bool ShowYesNo(string title, string description, string yesButtonText = "Yes", string noButtonText = "No");

    /// <summary>
    /// Список диагностических записей, которые возвращает diagnosticAction
    /// </summary>
    void ShowDiagnostics(
        string title,
        string description,
        string continueButtonText,
        Func<IEnumerable<TerminalMonitoring.Sdk.Models.DiagnosticItem>> diagnosticAction);

    /// <summary>
    /// Ожидание: опрашивает isComplete и по готовности вызывает onComplete, по кнопке отмены — onCancel
    /// </summary>
    void ShowWait(
        string title,
        string description,
        string cancelButtonText,
        Func<bool> isComplete,
        Action onCancel,
        Action onComplete);

    #endregion
}
