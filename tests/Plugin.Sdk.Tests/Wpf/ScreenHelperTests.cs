/*
 * Checks ScreenHelper against WinForms' Screen list. It must find the primary screen and look up
 * screens by index, returning null outside 0 to the last index. It must also find a screen by
 * predicate and return null when none matches.
 */
using System.Windows.Forms;
using Plugin.Sdk.Wpf.Helpers;
using Xunit;

namespace Plugin.Sdk.Tests.Wpf
{
    /// <summary>
    /// Мониторы WinForms (под Xvfb): основной, по номеру, по условию
    /// </summary>
    public class ScreenHelperTests
    {
        [Fact]
        public void FindsPrimaryScreen_ByNumber_AndByPredicate()
        {
            // Refreshes the helper's screen list first, so the lookups reflect the current
            // displays.
            ScreenHelper.RefreshScreenCache();
            var primary = ScreenHelper.GetPrimaryScreen();

            Assert.NotNull(primary);
            Assert.True(primary.Primary);
            Assert.Equal(Screen.AllScreens[0].DeviceName, ScreenHelper.GetScreenWithNumber(0).DeviceName);
            Assert.Null(ScreenHelper.GetScreenWithNumber(Screen.AllScreens.Length));
            Assert.Null(ScreenHelper.GetScreenWithNumber(-1));
            // Assert.Same requires GetScreen and GetPrimaryScreen to return the very same object.
            Assert.Same(primary, ScreenHelper.GetScreen(screen => screen.Primary));
            // No screen has a negative width, so this predicate never matches.
            Assert.Null(ScreenHelper.GetScreen(screen => screen.Bounds.Width < 0));
        }
    }
}
