/*
 * Static holder for the Autofac container passed to SetContainer. It stays null until that call.
 */
using Autofac;

namespace Plugin.Sdk.Wpf;
public static class PluginContext
{
    public static IContainer Container { get; private set; }

    public static void SetContainer(IContainer container)
    {
        Container = container;
    }
}
