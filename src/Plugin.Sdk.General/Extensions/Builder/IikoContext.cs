using System;
using System.Linq;
using System.Reactive.Disposables;
using Autofac;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Workers;
using Serilog;
using Module = Autofac.Module;

namespace Plugin.Sdk.Extensions.Builder;

/// <summary>
/// The context of Autofac DI container
/// </summary>
public static class IikoContext
{
    /// <summary>
    /// Registers custom configurations for the iiko Front plugin.
    /// </summary>
    /// <param name="builder">The Autofac container builder.</param>
    /// <param name="frontPlugin">The iiko Front plugin.</param>
    public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, IFrontPlugin frontPlugin)
    {
        // The plugin adds its own registrations to this same builder; in Autofac the later
        // registration for a service wins, so call order relative to the other extensions matters.
        frontPlugin.Configuration(builder);
        return builder;
    }

    public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder) where T : IGeneralConstantsService
    {
        // One shared instance; the logger and the credentials factory both resolve
        // IGeneralConstantsService, so their first resolve fails if this was never called.
        builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();
        return builder;
    }

    /// <summary>
    /// Registers all worker classes from <see cref="IWorker"/> type in the specified assembly.
    /// </summary>
    /// <param name="builder">The Autofac container builder.</param>
    /// <param name="assembly">The specified assembly which contains all workers for registration.</param>
    /// <param name="subscription">The collection of subscriptions for managing event subscriptions.</param>
    /// <returns>The updated <see cref="ContainerBuilder"/> instance.We return the updated builder, so it can be used in a fluent way,</returns>
    public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, System.Reflection.Assembly assembly, CompositeDisposable subscription)
    {
        // Each concrete type assignable to IWorker becomes one shared instance registered as its
        // own type only, so resolving IWorker itself finds none. The hook runs on first resolve,
        // not at build, so a worker joins the subscription only once something resolves it.
        builder.RegisterAssemblyTypes(assembly)
            .Where(type => typeof(IWorker).IsAssignableFrom(type))
            .SingleInstance()
            .OnActivated(args =>
            {
                var logger = args.Context.Resolve<ILogger>();
                var worker = args.Instance as IWorker;
            
                // A failure here is only logged; the instance is still handed to whoever resolved
                // it.
                try
                {
                    // From here on, disposing the subscription disposes the worker.
                    subscription.Add(worker!);
                    logger.Information("Worker {WorkerName} was registered.", worker!.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });

        // Registered without the activation hook, so this method never adds it to the
        // subscription.
        builder.RegisterType<TerminalConnectionWorker>()
            .SingleInstance();
            
        return builder;
    }

    public static ContainerBuilder AddAndRegisterPluginStateHandler<TPluginStateHandler>(this ContainerBuilder builder, CompositeDisposable subscription)
        where TPluginStateHandler : class, IDisposable
    {
        // A single concrete type rather than a scan; it is added to the subscription the first
        // time it is resolved.
        builder.RegisterType<TPluginStateHandler>()
            .SingleInstance()
            .OnActivated(args =>
            {
                var logger = args.Context.Resolve<ILogger>();
                var worker = args.Instance;
            
                try
                {
                    subscription.Add(worker!);
                    logger.Information("Handler {HandlerName} was registered.", worker!.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });

        return builder;
    }

    /// <summary>
    /// Registers all event handler classes from <see cref="IEventsHandler"/> type in the specified assembly.
    /// </summary>
    /// <param name="builder">The Autofac container builder.</param>
    /// <param name="assembly">The specified assembly which contains all handlers for registration.</param>
    /// <param name="subscription">The collection of subscriptions for managing event subscriptions.</param>
    /// <returns>The updated <see cref="ContainerBuilder"/> instance.We return the updated builder, so it can be used in a fluent way,</returns>
    public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, System.Reflection.Assembly assembly, CompositeDisposable subscription)
    {
        // Same pattern as the worker scan: each IEventsHandler type is a singleton registered as
        // itself and subscribed on first resolve.
        builder.RegisterAssemblyTypes(assembly)
            .Where(type => typeof(IEventsHandler).IsAssignableFrom(type))
            .SingleInstance()
            .OnActivated(args =>
            {
                var logger = args.Context.Resolve<ILogger>();
                var worker = args.Instance as IEventsHandler;
            
                try
                {
                    subscription.Add(worker!);
                    logger.Information("Handler {HandlerName} was registered.", worker!.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });

        return builder;
    }

    /// <summary>
    /// Registers and adds payment processors to the provided Autofac container builder.
    /// </summary>
    /// <typeparam name="TProcessor">The type of payment processor.</typeparam>
    /// <param name="builder">The Autofac container builder.</param>
    /// <param name="assembly">The specified assembly which contains all payment processors for registration.</param>
    /// <param name="subscription">The composite disposable object that holds the events list subscription.</param>
    /// <param name="register">The function that takes an instance of the payment processor and returns an IDisposable object for registration the current class.</param>
    /// <returns>The updated <see cref="ContainerBuilder"/> instance.We return the updated builder, so it can be used in a fluent way,</returns>
    public static ContainerBuilder AddAndRegisterPaymentProcessors<TProcessor>(this ContainerBuilder builder, System.Reflection.Assembly assembly, CompositeDisposable subscription, Func<TProcessor, IDisposable> register) where TProcessor : class
    {
        // Each concrete type assignable to TProcessor is one shared instance, registered as itself
        // and activated lazily.
        builder.RegisterAssemblyTypes(assembly)
            .Where(type => typeof(TProcessor).IsAssignableFrom(type))
            .SingleInstance()
            .OnActivated(args =>
            {
                var logger = args.Context.Resolve<ILogger>();
                var processor = args.Instance as TProcessor;
            
                try
                {
                    // The subscription keeps the disposable returned by register, not the
                    // processor, so disposing it undoes that registration without disposing the
                    // processor.
                    subscription.Add(register(processor!));
                    logger.Information("Payment processor {ProcessorName} was registered.", processor!.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });

        return builder;
    }

    /// <summary>
    /// Registers and adds cheque processors to the provided Autofac container builder.
    /// </summary>
    /// <typeparam name="TChequeTaskProcessor">The type of cheque processor.</typeparam>
    /// <param name="builder">The Autofac container builder.</param>
    /// <param name="assembly">The specified assembly which contains all cheque task processors for registration.</param>
    /// <param name="subscription">The composite disposable object that holds the events list subscription.</param>
    /// <param name="register">The function that takes an instance of the cheque processor and returns an IDisposable object for registration the current class.</param>
    /// <returns>The updated <see cref="ContainerBuilder"/> instance.We return the updated builder, so it can be used in a fluent way,</returns>
    public static ContainerBuilder AddAndRegisterChequeTaskProcessor<TChequeTaskProcessor>(this ContainerBuilder builder, System.Reflection.Assembly assembly, CompositeDisposable subscription, Func<TChequeTaskProcessor, IDisposable> register) where TChequeTaskProcessor : class
    {
        // Same as the payment processors: the subscription holds what register returns, not the
        // processor.
        builder.RegisterAssemblyTypes(assembly)
            .Where(type => typeof(TChequeTaskProcessor).IsAssignableFrom(type))
            .SingleInstance()
            .OnActivated(args =>
            {
                var logger = args.Context.Resolve<ILogger>();
                var processor = args.Instance as TChequeTaskProcessor;
                
                try
                {
                    subscription.Add(register(processor!));
                    logger.Information("Cheque processor {ProcessorName} was registered.", processor!.GetType().Name);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                }
            });
        return builder;
    }

    /// <summary>
    /// Used as the pin only when the constants service returns null.
    /// </summary>
    private const string IikoUserPin = "<IIKO_USER_PIN>";

    /// <summary>
    /// Adds plugin user credentials to the given container builder object.
    /// </summary>
    /// <typeparam name="TCredentials">The type of credentials object.</typeparam>
    /// <param name="builder">The container builder to add the credentials object to.</param>
    /// <param name="authenticateByPin">The function to authenticate the plugin user after successful authentication in the POS system.</param>
    /// <param name="onError">The error function that will be invoked, if any error has occurred during authentication.</param>
    /// <returns>The container builder</returns>
    /// <remarks>
    /// The credentials object contains information about the current plugin user, such as user ID and permissions.
    /// The function add plugin user credentials to the Autofac container builder.
    /// An instance of the credentials object is registered as a single instance and is accessible through dependency injection.
    /// The authenticateByPin function is used to authenticate the plugin user after successful authentication in the POS system.
    /// The function takes one parameter: pin.
    ///
    /// The pin parameter is the personal identification number of the plugin user.
    ///
    /// The onError function is invoked if there is any error during authentication.
    /// This function returns a user object with the specified user id and pin.
    /// The onError function takes two parameters: exception and pin.
    /// Example usage: you dont't have any connection in your pos system, or you could not mapped plugin user on the iikoServer.
    ///
    /// The exception parameter is the exception that occurred during authentication.
    /// The pin parameter is the personal identification number of the plugin user.
    /// The function returns a credentials object.
    /// If there is any error during authentication, the onError function is invoked and its return value is used as the credentials object.
    /// </remarks>
    public static ContainerBuilder AddPluginUserCredentials<TCredentials>(this ContainerBuilder builder,
        Func<string, TCredentials> authenticateByPin,
        Func<Exception, string, TCredentials> onError)
        where TCredentials : class
    {
        // The factory runs once, on the first resolve of TCredentials. Whatever it returns,
        // including the onError result, is kept for the container's lifetime, and authentication
        // is not retried.
        builder.Register(context =>
            {
                var generalConstants = context.Resolve<IGeneralConstantsService>();
                var pin = generalConstants.IikoUserPin ?? IikoUserPin;
                try
                {
                    return authenticateByPin.Invoke(pin);
                }
                catch (Exception e)
                {
                    // If onError throws, the exception reaches the code that resolved
                    // TCredentials.
                    return onError.Invoke(e, pin);
                }
            })
            .As<TCredentials>().SingleInstance();
        return builder;
    }

    /// <summary>
    /// Registers general terminal information used for all integration services
    /// </summary>
    /// <param name="builder">The ContainerBuilder object used to register components.</param>
    /// <param name="terminalInfo">The general terminal information.</param>
    /// <returns>The updated ContainerBuilder object.</returns>
    public static ContainerBuilder AddGeneralTerminalInfo(this ContainerBuilder builder, GeneralTerminalInfo terminalInfo)
    {
        // No lifetime is set, but the lambda always returns the captured object, so every resolve
        // yields the same instance.
        builder.Register(context => terminalInfo).AsSelf();
        return builder;
    }
}
