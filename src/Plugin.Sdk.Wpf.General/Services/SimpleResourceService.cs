/*
 * Supplies a dark or light color theme as a ResourceDictionary merged into a dictionary the caller
 * supplies. SimpleResourceService loads both theme dictionaries from this assembly when it is
 * constructed.
 */
using System;
using System.Windows;

namespace Plugin.Sdk.Wpf.Services
{
    public abstract class ResourceService
    {
        #region Properties

        protected virtual string DarkThemeUri => @"/Plugin.Sdk.Wpf.General;component/Styles/Theme.Colors.Dark.xaml";

        protected virtual string LightThemeUri => @"/Plugin.Sdk.Wpf.General;component/Styles/Theme.Colors.Light.xaml";

        protected virtual ResourceDictionary DarkThemeResourceDictionary { get; set; }

        protected virtual ResourceDictionary LightThemeResourceDictionary { get; set; }

        /// <summary>
        /// Defaults to true, so without an override SetTheme merges the dark dictionary.
        /// </summary>
        protected virtual bool IsDarkTheme { get; } = true;

        #endregion

        #region Methods

        /// <summary>
        /// Relies on Load having filled both dictionary properties. Only the one matching
        /// IsDarkTheme is added.
        /// </summary>
        public virtual void SetTheme(ResourceDictionary dictionary)
        {
            if(IsDarkTheme)
                dictionary.MergedDictionaries.Add(DarkThemeResourceDictionary);
            else
                dictionary.MergedDictionaries.Add(LightThemeResourceDictionary);
        }

        #endregion

        #region Load

        protected virtual void Load()
        {
            // LoadComponent reads the compiled XAML at each relative URI. The as cast leaves the
            // property null when the resource is not a ResourceDictionary.
            DarkThemeResourceDictionary = Application.LoadComponent(new Uri(DarkThemeUri, UriKind.Relative)) as ResourceDictionary;
            LightThemeResourceDictionary = Application.LoadComponent(new Uri(LightThemeUri, UriKind.Relative)) as ResourceDictionary;
        }

        #endregion
    }

    public class SimpleResourceService : ResourceService
    {
        public SimpleResourceService()
        {
            Load();
        }
    }
}
