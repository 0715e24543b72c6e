using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

namespace Plugin.Sdk.Wpf.Extensions;

public static class WindowExtensions
{
    private const string IikoFrontProcessName = "iikoFront.Net";

    /// <summary>
    /// Filled on the first call and never refreshed afterwards.
    /// </summary>
    private static Process _iikoFrontProcess;

    /// <summary>
    /// Процесс iikoFront, найденный один раз (плагин вне его — текущий процесс)
    /// </summary>
    public static Process GetCachedIikoFrontProcess()
        => _iikoFrontProcess ??= Process.GetProcessesByName(IikoFrontProcessName).FirstOrDefault() ?? Process.GetCurrentProcess();

    /// <summary>
    /// Монитор главного окна процесса или null, если окна нет
    /// </summary>
    public static Screen GetProcessScreen(Process process)
        => process.MainWindowHandle != IntPtr.Zero ? Screen.FromHandle(process.MainWindowHandle) : null;

    /// <summary>
    /// Поставить окно в центр рабочей области монитора
    /// </summary>
    public static void MoveToScreen(this Window window, Screen screen)
    {
        // Монитор в пикселях устройства, окно — в единицах WPF
        var fromDevice = PresentationSource.FromVisual(window)?.CompositionTarget.TransformFromDevice ?? Matrix.Identity;
        // WorkingArea leaves out the taskbar area.
        var area = screen.WorkingArea;
        var topLeft = fromDevice.Transform(new Point(area.Left, area.Top));
        var size = fromDevice.Transform(new Vector(area.Width, area.Height));

        // ActualWidth and ActualHeight are 0 before layout, which would put the window's top-left
        // corner at the centre. Example: with a 1920-wide area, no scaling and an 800-wide window,
        // Left is 560.
        window.Left = topLeft.X + (size.X - window.ActualWidth) / 2;
        window.Top = topLeft.Y + (size.Y - window.ActualHeight) / 2;
    }

    /// <summary>
    /// Сделать окно подчинённым главному окну iikoFront
    /// </summary>
    public static void AttachingToIikoWindowProcess(this Window window)
    {
        // When iikoFront has no main window the handle is IntPtr.Zero, and the window gets no
        // owner.
        new WindowInteropHelper(window).Owner = GetCachedIikoFrontProcess().MainWindowHandle;
    }
}
