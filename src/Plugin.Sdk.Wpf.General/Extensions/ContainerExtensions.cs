/*
 * Points the registered Splat Autofac resolver at the built container; call it once, after Build.
 */
using Autofac;
using Splat.Autofac;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ContainerExtensions
    {
        public static IContainer SetReactiveLifetimeScope(this IContainer container)
        {
            container.Resolve<AutofacDependencyResolver>().SetLifetimeScope(container);
            return container;
        }
    }
}
