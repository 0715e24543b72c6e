/*
 * Registers the plugin UI's services, view models and views in an Autofac container and connects
 * ReactiveUI to it. RegisterScreens adds the fixed services and calls RegisterResourceServices. It
 * then scans the SDK's own assembly and the caller's assembly by naming convention, pairing each
 * view model with its view as IViewFor. Last, it creates a Splat Autofac resolver, registers that
 * resolver as an instance and initialises ReactiveUI on it.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

using Autofac;
using Splat.Autofac;
using ReactiveUI;

using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Views;

using Type = System.Type;
using ResourceService = Plugin.Sdk.Wpf.Services.ResourceService;
using DialogService = Plugin.Sdk.Wpf.Services.DialogService;
using Plugin.Sdk.Wpf.Helpers;
using System.Collections.Generic;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder RegisterResourceServices(this ContainerBuilder builder, Assembly assembly)
        {
            // Fallback for ResourceService. Autofac's default is the last registration, so a
            // matching type found below takes precedence.
            builder.RegisterType<SimpleResourceService>().As<ResourceService>().SingleInstance();

            foreach (Type serviceType in assembly.GetExportedTypes()
                .Where(type => 
                    type.Name.EndsWith("ResourceService") && !type.IsAbstract && !type.IsInterface))
            {
                Type baseType = serviceType.BaseType;
                Type serviceInterface = serviceType.GetInterfaces()
                    .FirstOrDefault(type => type.Name == $"I{serviceType.Name}");

                // Only classes whose direct base type's name starts with ResourceService are
                // registered, and they are registered as that base type rather than as themselves.
                if (baseType is not null && baseType.Name.StartsWith("ResourceService"))
                {
                    builder.RegisterType(serviceType).As(baseType).SingleInstance();
                }
            }

            return builder;
        }

        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterType<AppRouterScreen>();
            builder.RegisterType<DialogNotifyService>().As<IDialogNotifyService>().SingleInstance();
            builder.RegisterType<AppRouter>().AsSelf();
            builder.RegisterType<DialogService>().As<IDialogService>();

            builder.RegisterResourceServices(assembly);

            // The SDK assembly goes first. For the same IViewFor, a view in the caller's assembly
            // is then registered later and becomes the default.
            RegisterAssemblyScreens(builder, Assembly.GetAssembly(typeof(DialogService)));
            RegisterAssemblyScreens(builder, assembly);
            
            var dependencyResolver = builder.UseAutofacDependencyResolver();
            // Registered so that ContainerExtensions.SetReactiveLifetimeScope can resolve it once
            // the container is built.
            builder.RegisterInstance(dependencyResolver);
            dependencyResolver.InitializeReactiveUI();

            return builder;
        }

        private static void RegisterAssemblyScreens(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterAssemblyTypes(assembly).Where(type => type.Name.EndsWith("ViewModel"));

            IEnumerable<Type> viewModels = assembly.GetExportedTypes().Where(type => type.Name.EndsWith("ViewModel") && !type.IsAbstract && !type.IsInterface);
            IEnumerable<Type> views = assembly.GetExportedTypes().Where(type => type.Name.EndsWith("View") && !type.IsAbstract && !type.IsInterface);

            // Pairs by name: LoginViewModel becomes LoginView and matches a view with exactly that
            // name. View models without a matching view are still registered above but get no
            // IViewFor.
            foreach ((Type ViewModelType, Type ViewType) mapped in viewModels.Join(views, vm => vm.Name.Replace("ViewModel", "View"), v => v.Name, (vm, v) => (ViewModelType: vm, ViewType: v)))
            {
                var iViewFor = typeof(IViewFor<>).MakeGenericType(mapped.ViewModelType);
                builder.RegisterType(mapped.ViewType).As(iViewFor);
            }
        }
    }
}
