/*
 * Caches the Windows Forms screen list and primary screen behind one lock. The cache is filled on
 * first use and otherwise refreshed only when RefreshScreenCache is called, so later display
 * changes are not seen until then.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        private static readonly object _screenCacheLock = new object();
        private static Screen[] _cachedAllScreens;
        private static Screen _cachedPrimaryScreen;

        public static Screen GetPrimaryScreen()
        {
            lock (_screenCacheLock)
            {
                // If no screen reports Primary, this stays null and every call triggers a refresh.
                if (_cachedPrimaryScreen == null)
                {
                    RefreshScreenCache();
                }
                return _cachedPrimaryScreen;
            }
        }

        public static Screen GetScreenWithNumber(int number)
        {
            lock (_screenCacheLock)
            {
                if (_cachedAllScreens == null)
                {
                    RefreshScreenCache();
                }

                // The index is zero-based in Screen.AllScreens order; a negative or out-of-range
                // number returns null instead of throwing.
                try
                {
                    return _cachedAllScreens[number];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        
        public static Screen GetScreen(Func<Screen, bool> func)
        {
            lock (_screenCacheLock)
            {
                if (_cachedAllScreens == null)
                {
                    RefreshScreenCache();
                }

                // Returns the first cached screen the predicate accepts, or null if none matches.
                return _cachedAllScreens.FirstOrDefault(func);
            }
        }
        
        public static void RefreshScreenCache()
        {
            // Monitor locks are reentrant, so the getters can call this while already holding the
            // lock.
            lock (_screenCacheLock)
            {
                _cachedAllScreens = Screen.AllScreens;
                _cachedPrimaryScreen = _cachedAllScreens.FirstOrDefault(s => s.Primary);
            }
        }
    }
}
