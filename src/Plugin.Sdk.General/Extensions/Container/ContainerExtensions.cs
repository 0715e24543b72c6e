/*
 * These extension steps run on a built Autofac container, and each returns that same container so
 * the calls can be chained. SetContainerToLocator hands the container to an action the caller
 * supplies. RunPlugin starts a front plugin and logs the component key, version and environment.
 * CreateAllWithPrecreationAttribute eagerly resolves the registered implementation types that
 * carry PrecreationAttribute.
 */
using Autofac;
using Serilog;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using System;
using System.Linq;
using System.Reactive.Disposables;

namespace Plugin.Sdk.Extensions.Container
{
    public static class ContainerExtensions
    {
        /// <summary>
        /// Регистрируем контейнер в статик контейнер локаторе
        /// </summary>
        /// <param name="container"></param>
        /// <param name="setAction"></param>
        /// <returns></returns>
        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setAction)
        {
            setAction.Invoke(container);

            return container;
        }

        public static IContainer RunPlugin(this IContainer container, IFrontPlugin frontPlugin, CompositeDisposable subscription)
        {
            // Both services are resolved before the plugin runs, so a missing registration throws
            // before Run starts; the start message is logged only after Run returns.
            var logger = container.Resolve<ILogger>();
            var generalConstantsService = container.Resolve<IGeneralConstantsService>();

            frontPlugin.Run(container, subscription);

            logger.Information("Start project:{ComponentKey}, version:{ReleaseVersion}, env:{ReleaseType}", 
                generalConstantsService.ComponentKey,
                generalConstantsService.ReleaseVersion,
                generalConstantsService.ReleaseType);

            return container;
        }

        /// <summary>
        /// Метод предварительно создает все зависимости которые
        /// были помечены атрибутом <see cref="PrecreationAttribute"/>
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            var logger = container.Resolve<ILogger>();
            // Each registration's concrete LimitType is checked for the attribute and then
            // resolved by that type, so the type must be resolvable as itself. A type registered
            // more than once is resolved once per registration.
            var list = container.ComponentRegistry.Registrations.Select(item => item.Activator.LimitType).Where(item => Attribute.IsDefined(item, typeof(PrecreationAttribute))).Select(item => container.Resolve(item)).ToList();
            list.ForEach(item =>
            {
                logger.Information("An object of type {TypeName} was pre-created automatically.", item.GetType().Name);
            });
            return container;
        }
    }
}
