using System.Linq;
using System.Reactive.Disposables;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models.CacheOptions;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Example
{
    /// <summary>
    /// Класс, который создаёт iikoFront: весь запуск делают BaseEntryPoint и EntryPointV8.
    /// </summary>
    public sealed class ExamplePlugin : EntryPointV8<ExampleFrontPlugin, ExampleConstantsService>, Resto.Front.Api.IFrontPlugin
    {
    }

    /// <summary>
    /// Константы примера: облако и Sentry — заглушки на localhost.
    /// </summary>
    public sealed class ExampleConstantsService : IGeneralConstantsService
    {
        public string ComponentKey => "plugin-sdk-example";
        public string ComponentToken => string.Empty;
        public string ReleaseVersion => "1.0.0";
        public string ReleaseType => "debug";
        public string SentryDsn => "http://key@localhost:5195/1";
        /// <summary>
        /// PIN пользователя плагина, заведённого на хосте (examples/FrontHost).
        /// </summary>
        public string? IikoUserPin => "1234";
        public int PluginLicenseModuleId => 1000;
    }

    /// <summary>
    /// Платёжная система примера: EntryPointV8 регистрирует её в iikoFront при создании.
    /// </summary>
    [Precreation]
    public sealed class ExamplePaymentProcessor : IPaymentProcessor
    {
    }

    /// <summary>
    /// Обработчик задач печати чеков примера: EntryPointV8 регистрирует его в iikoFront при создании.
    /// </summary>
    [Precreation]
    public sealed class ExampleChequeTaskProcessor : IChequeTaskProcessor
    {
    }

    /// <summary>
    /// Плагин примера: берёт данные хоста через сервисы SDK и пишет, что получил.
    /// </summary>
    public sealed class ExampleFrontPlugin : Interfaces.IFrontPlugin
    {
        private const string NoteKey = "ExampleNote";

        public void Configuration(ContainerBuilder builder)
        {
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
            var logger = container.Resolve<ILogger>();
            var operations = container.Resolve<IOperationService>();
            var assortment = container.Resolve<IAssortmentService>();
            var externalData = container.Resolve<IExternalDataService>();

            var product = assortment.GetProductByIdentifier("1001");
            logger.Information("[{ServiceName}] Продукт по артикулу {Number}: {ProductName} ({ProductId})",
                nameof(ExampleFrontPlugin), "1001", product?.Name, product?.Id);

            var hostProducts = assortment.GetProductIdsByHostRestraunt()
                .Select(id => operations.TryGetProductById(id).Name)
                .OrderBy(name => name);
            logger.Information("[{ServiceName}] Продукты в меню отделений группы {GroupName}: {ProductNames}",
                nameof(ExampleFrontPlugin), operations.GetHostTerminalsGroup().Name, string.Join(", ", hostProducts));

            var order = operations.GetOrders().FirstOrDefault();
            if (order != null)
            {
                externalData.SetOrderExternalData(NoteKey, "Гость просил без сахара", order,
                    new ExternalDataCacheOptions { CacheType = CacheType.CustomData });
                logger.Information("[{ServiceName}] Внешние данные заказа №{OrderNumber}: в заказе «{OrderValue}», через SDK «{SdkValue}»",
                    nameof(ExampleFrontPlugin), order.Number, operations.TryGetOrderExternalDataByKey(order, NoteKey),
                    externalData.TryGetOrderExternalData(NoteKey, order));
            }

            container.Resolve<ISentryEventService>().TrackEvent("ExamplePluginStarted", operations.GetHostTerminal().Id.ToString());
        }
    }
}
