// Stand-in for iikoFront itself behind IOperationService: the host's data in memory, filled by the host's part
// (examples/FrontHost) or a test the way iikoFront's own data would be. Each plug-in gets its own view (ForPlugin)
// of the same host: its name and licence module id mark what it registers and writes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api
{
    public sealed class InMemoryOperationService : IOperationService
    {
        #region Private Class
        private sealed class ExternalData
        {
            public string Value;
            public bool IsPublic;
            public string PluginName;
        }

        private sealed class ExternalOperation : IExternalOperation
        {
            public string ServiceName { get; set; }
            public string OperationName { get; set; }
            public string PluginName { get; set; }
            public int LicenseModuleId { get; set; }
            public ExternalOperationHandler Handler { get; set; }
        }
        #endregion

        #region Private Fields
        // Общие для всех плагинов данные хоста (ForPlugin копирует ссылки)
        private readonly object _sync = new object();
        private readonly List<Product> _products = new List<Product>();
        private readonly List<Order> _orders = new List<Order>();
        private readonly Dictionary<(Guid OrderId, string Key), ExternalData> _externalData = new Dictionary<(Guid OrderId, string Key), ExternalData>();
        private readonly Dictionary<string, string> _customData = new Dictionary<string, string>();
        private readonly HashSet<string> _userPins = new HashSet<string>();
        private readonly List<IPaymentProcessor> _paymentProcessors = new List<IPaymentProcessor>();
        private readonly List<IChequeTaskProcessor> _chequeTaskProcessors = new List<IChequeTaskProcessor>();
        private readonly List<ExternalOperation> _externalOperations = new List<ExternalOperation>();
        private readonly Dictionary<string, Action> _pluginsMenu = new Dictionary<string, Action>();
        #endregion

        public InMemoryOperationService(Restaurant hostRestaurant, Terminal hostTerminal, TerminalsGroup hostTerminalsGroup, string pluginName, int licenseModuleId)
        {
            HostRestaurant = hostRestaurant;
            HostTerminal = hostTerminal;
            HostTerminalsGroup = hostTerminalsGroup;
            PluginName = pluginName;
            LicenseModuleId = licenseModuleId;
        }

        #region Host data (filled by the host's part)
        public Restaurant HostRestaurant { get; }

        public Terminal HostTerminal { get; }

        public TerminalsGroup HostTerminalsGroup { get; }

        /// <summary>
        /// Плагин, которому выдан этот экземпляр.
        /// </summary>
        public string PluginName { get; private set; }

        public int LicenseModuleId { get; private set; }

        public IReadOnlyList<IPaymentProcessor> PaymentProcessors
        {
            get { lock (_sync) return _paymentProcessors.ToList(); }
        }

        public IReadOnlyList<IChequeTaskProcessor> ChequeTaskProcessors
        {
            get { lock (_sync) return _chequeTaskProcessors.ToList(); }
        }

        /// <summary>
        /// Кнопки меню плагинов: подпись и действие по нажатию.
        /// </summary>
        public IReadOnlyDictionary<string, Action> PluginsMenu
        {
            get { lock (_sync) return _pluginsMenu.ToDictionary(item => item.Key, item => item.Value); }
        }

        /// <summary>
        /// Тот же хост для другого плагина.
        /// </summary>
        public InMemoryOperationService ForPlugin(string pluginName, int licenseModuleId)
        {
            var view = (InMemoryOperationService)MemberwiseClone();
            view.PluginName = pluginName;
            view.LicenseModuleId = licenseModuleId;
            return view;
        }

        public void AddProduct(Product product)
        {
            lock (_sync) _products.Add(product);
        }

        public void AddOrder(Order order)
        {
            lock (_sync) _orders.Add(order);
        }

        public void AddUser(string pin)
        {
            lock (_sync) _userPins.Add(pin);
        }

        /// <summary>
        /// Очистка CustomData хостом: сохраняются только ключи, которые назвали подписчики BeforeCustomDataClear.
        /// </summary>
        public void ClearCustomData(InMemoryNotificationService notifications)
        {
            var request = new CustomDataClearRequest(GetAllCustomData().ToDictionary(item => item.Key, item => item.Value));
            notifications.BeforeCustomDataClearSubject.OnNext(request);
            lock (_sync)
            {
                foreach (var key in _customData.Keys.Where(key => !request.KeysToKeep.Contains(key)).ToList())
                {
                    _customData.Remove(key);
                }
            }
        }
        #endregion

        #region IOperationService
        public IRestaurant GetHostRestaurant() => HostRestaurant;

        public ITerminal GetHostTerminal() => HostTerminal;

        public ITerminalsGroup GetHostTerminalsGroup() => HostTerminalsGroup;

        public IReadOnlyList<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup)
        {
            return ((TerminalsGroup)terminalsGroup).Sections;
        }

        public IProduct TryGetProductById(Guid productId)
        {
            lock (_sync) return _products.FirstOrDefault(product => product.Id == productId);
        }

        public IReadOnlyList<IProduct> GetActiveProducts()
        {
            lock (_sync) return _products.Where(product => product.IsActive).ToList();
        }

        public IReadOnlyList<IProduct> GetAllProducts()
        {
            lock (_sync) return _products.ToList();
        }

        public IReadOnlyList<IOrder> GetOrders()
        {
            lock (_sync) return _orders.ToList();
        }

        public IOrder TryGetOrderById(Guid orderId)
        {
            lock (_sync) return _orders.FirstOrDefault(order => order.Id == orderId);
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            lock (_sync)
            {
                GetOrder(order);
                return _externalData.TryGetValue((order.Id, key), out var data) && (data.IsPublic || data.PluginName == PluginName)
                    ? data.Value
                    : null;
            }
        }

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            lock (_sync)
            {
                EnsureOrderEditable(order);
                _externalData[(order.Id, key)] = new ExternalData { Value = value, IsPublic = isPublic, PluginName = PluginName };
            }
        }

        public void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials)
        {
            lock (_sync)
            {
                EnsureOrderEditable(order);
                _externalData.Remove((order.Id, key));
            }
        }

        public void AddOrUpdateCustomData(string key, string value)
        {
            lock (_sync) _customData[key] = value;
        }

        public string TryGetCustomData(string key)
        {
            lock (_sync) return _customData.TryGetValue(key, out var value) ? value : null;
        }

        public bool TryRemoveCustomData(string key)
        {
            lock (_sync) return _customData.Remove(key);
        }

        public IReadOnlyDictionary<string, string> GetAllCustomData()
        {
            lock (_sync) return new Dictionary<string, string>(_customData);
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            lock (_sync)
            {
                if (!_userPins.Contains(pin))
                {
                    throw new EntityNotFoundException("User with the given PIN not found");
                }
            }

            return new Credentials(pin);
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            lock (_sync) _paymentProcessors.Add(paymentProcessor);
            return Disposable.Create(() => { lock (_sync) _paymentProcessors.Remove(paymentProcessor); });
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
        {
            lock (_sync) _chequeTaskProcessors.Add(chequeTaskProcessor);
            return Disposable.Create(() => { lock (_sync) _chequeTaskProcessors.Remove(chequeTaskProcessor); });
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action callback)
        {
            lock (_sync) _pluginsMenu.Add(caption, callback);
            return Disposable.Create(() => { lock (_sync) _pluginsMenu.Remove(caption); });
        }

        public IDisposable RegisterExternalOperation(string serviceName, string operationName, ExternalOperationHandler handler)
        {
            var operation = new ExternalOperation
            {
                ServiceName = serviceName, OperationName = operationName, PluginName = PluginName, LicenseModuleId = LicenseModuleId, Handler = handler
            };
            lock (_sync)
            {
                if (FindOperation(serviceName, operationName) != null)
                {
                    throw new InvalidOperationException($"External operation {serviceName}.{operationName} is already registered");
                }

                _externalOperations.Add(operation);
            }

            return Disposable.Create(() => { lock (_sync) _externalOperations.Remove(operation); });
        }

        public IReadOnlyList<IExternalOperation> GetExternalOperations()
        {
            lock (_sync) return _externalOperations.ToList();
        }

        public byte[] CallExternalOperation(string serviceName, string operationName, byte[] input)
        {
            ExternalOperation operation;
            lock (_sync) operation = FindOperation(serviceName, operationName);

            if (operation == null)
            {
                throw new ExternalOperationFailedException($"External operation {serviceName}.{operationName} is not registered");
            }

            try
            {
                return operation.Handler(input, PluginName, LicenseModuleId, HostTerminal.Id);
            }
            catch (Exception e)
            {
                throw new ExternalOperationFailedException($"External operation {serviceName}.{operationName} failed: {e.Message}", e);
            }
        }
        #endregion

        #region Private Methods
        private Order GetOrder(IOrder order)
        {
            return _orders.FirstOrDefault(item => item.Id == order.Id) ?? throw new EntityNotFoundException($"Order {order.Id} not found");
        }

        private void EnsureOrderEditable(IOrder order)
        {
            if (GetOrder(order).IsInUse)
            {
                throw new EntityAlreadyInUseException($"Order {order.Id} is being edited");
            }
        }

        private ExternalOperation FindOperation(string serviceName, string operationName)
        {
            return _externalOperations.FirstOrDefault(item => item.ServiceName == serviceName && item.OperationName == operationName);
        }
        #endregion
    }
}
