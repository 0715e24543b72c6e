// Stand-in for iikoFront's IOperationService (Resto.Front.Api, API V8): the members the SDK and the App call.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api
{
    /// <summary>
    /// Операции над данными iikoFront.
    /// </summary>
    public interface IOperationService
    {
        #region Terminal

        IRestaurant GetHostRestaurant();

        ITerminal GetHostTerminal();

        ITerminalsGroup GetHostTerminalsGroup();

        IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup);

        #endregion

        #region Assortment

        IProduct TryGetProductById(Guid productId);

        IReadOnlyList<IProduct> GetActiveProducts();

        IReadOnlyList<IProduct> GetAllProducts();

        #endregion

        #region Orders

        IReadOnlyList<IOrder> GetOrders();

        IOrder TryGetOrderById(Guid orderId);

        /// <summary>
        /// Внешние данные заказа по ключу: публичные или записанные этим плагином; null — нет таких.
        /// </summary>
        /// <exception cref="Exceptions.EntityNotFoundException">Заказа нет.</exception>
        string TryGetOrderExternalDataByKey(IOrder order, string key);

        /// <exception cref="Exceptions.EntityNotFoundException">Заказа нет.</exception>
        /// <exception cref="Exceptions.EntityAlreadyInUseException">Заказ редактируется.</exception>
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);

        /// <exception cref="Exceptions.EntityNotFoundException">Заказа нет.</exception>
        /// <exception cref="Exceptions.EntityAlreadyInUseException">Заказ редактируется.</exception>
        void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials);

        #endregion

        #region CustomData

        void AddOrUpdateCustomData(string key, string value);

        string TryGetCustomData(string key);

        bool TryRemoveCustomData(string key);

        IReadOnlyDictionary<string, string> GetAllCustomData();

        #endregion

        #region Security

        /// <exception cref="Exceptions.EntityNotFoundException">Пользователя с таким PIN нет.</exception>
        ICredentials AuthenticateByPin(string pin);

        #endregion

        #region Processors

        /// <summary>
        /// Регистрирует платёжную систему плагина до освобождения результата.
        /// </summary>
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);

        /// <summary>
        /// Регистрирует обработчик задач печати чеков до освобождения результата.
        /// </summary>
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);

        #endregion

        #region Plugins menu

        /// <summary>
        /// Добавляет кнопку в меню плагинов iikoFront до освобождения результата.
        /// </summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action callback);

        #endregion

        #region External operations

        /// <summary>
        /// Регистрирует операцию, которую могут вызывать другие плагины, до освобождения результата.
        /// </summary>
        /// <exception cref="InvalidOperationException">Операция с такими именами уже зарегистрирована.</exception>
        IDisposable RegisterExternalOperation(string serviceName, string operationName, ExternalOperationHandler handler);

        IReadOnlyList<IExternalOperation> GetExternalOperations();

        /// <exception cref="Exceptions.ExternalOperationFailedException">Операции нет или она завершилась ошибкой.</exception>
        byte[] CallExternalOperation(string serviceName, string operationName, byte[] input);

        #endregion
    }

    /// <summary>
    /// Обработчик внешней операции: данные вызова и кто вызывает.
    /// </summary>
    public delegate byte[] ExternalOperationHandler(byte[] input, string callerPluginName, int callerLicenseModuleId, Guid callerTerminalId);

    /// <summary>
    /// Внешняя операция, зарегистрированная плагином.
    /// </summary>
    public interface IExternalOperation
    {
        string ServiceName { get; }

        string OperationName { get; }

        string PluginName { get; }

        /// <summary>
        /// Модуль лицензии плагина, который зарегистрировал операцию.
        /// </summary>
        int LicenseModuleId { get; }
    }

    /// <summary>
    /// Платёжная система плагина.
    /// </summary>
    public interface IPaymentProcessor
    {
    }

    /// <summary>
    /// Обработчик задач печати чеков.
    /// </summary>
    public interface IChequeTaskProcessor
    {
    }
}
