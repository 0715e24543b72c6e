/*
 * Registers the SDK with the front API and routes logging to it. PreBuild adds the API wrapper to
 * the Autofac builder, then the payment and cheque-task processors found in the given assembly,
 * wired to Subscription, then the SDK services, in that order. The log overrides forward to
 * PluginContext.Log.
 */
using System;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Base;
using Plugin.Sdk.Extensions.Builder;
using Resto.Front.Api;

namespace Plugin.Sdk
{
    public abstract class EntryPointV8<TFrontPlugin, TGeneralConstantsService> : BaseEntryPoint<TFrontPlugin, TGeneralConstantsService>
        where TFrontPlugin : Interfaces.IFrontPlugin, new()
        where TGeneralConstantsService : Interfaces.IGeneralConstantsService
    {
        /// <inheritdoc />
        public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            // Регистрируем основные сервисы
            builder.AddIiko()                                              //Обертка с изменениями работы для IikoApi
                   .AddAndRegisterPaymentProcessors(assembly, Subscription) //Регистрация обработчиков OnPaymentBeginFastProcessing / OnPaymentBeginFastProcessingForOrder
                   .AddAndRegisterChequeTaskProcessor(assembly, Subscription)//Регистрация обработчиков OnQueuingTaskForPrintingChequeFastCreate 
                   .AddAndRegisterSdkServices();                           // Регистрация сервисов SDK
            // The same builder is returned so the caller can keep adding registrations after these
            // defaults.
            return builder;
        }
        
        #region Overrides of BaseEntryPoint

        /// <inheritdoc />
        public override void Info(string msg)
        {
            PluginContext.Log.Info(msg);
        }
        
        /// <inheritdoc />
        public override void Warn(string msg)
        {
            PluginContext.Log.Warn(msg);
        }

        /// <inheritdoc />
        public override void Error(string msg, Exception ex)
        {
            // A null exception goes to the message-only overload. The single-argument Error
            // overload relies on this by passing null.
            if (ex is null)
            {
                PluginContext.Log.Error(msg);
                return;
            }
            PluginContext.Log.Error(msg, ex);
        }

        /// <inheritdoc />
        public override void Error(string msg) => Error(msg, null);

        #endregion
    }
}
