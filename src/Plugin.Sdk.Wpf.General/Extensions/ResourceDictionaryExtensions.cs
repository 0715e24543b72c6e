/*
 * Empties a resource dictionary and merges in the application's resources, first making sure a WPF
 * Application exists.
 */
using System.Windows;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ResourceDictionaryHelpers
    {
        public static void SetTheme(this ResourceDictionary dictionary)
        {
            Application.Current.Initialize();
            dictionary.Clear();
            dictionary.MergedDictionaries.Add(Application.Current.Resources);
        }
    }
}
