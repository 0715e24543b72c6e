namespace Plugin.Sdk.Wpf.Enums;

/// <summary>
/// Как окно диалога связано с окном iikoFront
/// </summary>
public enum ProcessAttachingType
{
    /// <summary>
    /// Окно принадлежит главному окну iikoFront и держится его монитора
    /// </summary>
    ToIikoFront,

    /// <summary>
    /// Окно самостоятельное, поверх остальных, на мониторе, который задал вызывающий
    /// </summary>
    ProcessAttachingAccordingToSettings
}
