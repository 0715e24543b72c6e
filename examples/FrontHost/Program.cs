// The host's part: plays iikoFront and no more. Fills the host stand-in (stubs/Resto.Front.Api) with a restaurant, a terminal,
// its group and sections, products, an order and the plug-in user, sets PluginContext, creates the class of the
// plug-in assembly that implements IFrontPlugin, keeps it running until Enter (or the given seconds), disposes it.
// Start: mono examples/FrontHost/bin/Debug/net48/FrontHost.exe <plugin.dll> [seconds]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;

namespace FrontHost
{
    internal static class Program
    {
        /// <summary>
        /// Main returns 2 when no plug-in path is given and 0 once the plug-in has been disposed; a
        /// bad seconds argument, a failed load or a wrong count of plug-in classes ends it with an
        /// exception instead.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: FrontHost.exe <plugin.dll> [seconds]");
                return 2;
            }

            // Зависимости плагина лежат рядом с ним, как у плагинов iikoFront
            var pluginPath = Path.GetFullPath(args[0]);
            var pluginDirectory = Path.GetDirectoryName(pluginPath);
            // The handler runs only when the runtime fails to find an assembly by itself: a
            // request for "Autofac, Version=…" becomes <plugin folder>/Autofac.dll, and null lets
            // the load fail as usual; it is attached before the plug-in assembly is loaded so that
            // its references resolve.
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                var file = Path.Combine(pluginDirectory, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            // For "…/ExamplePlugin.dll" this gives "ExamplePlugin", which names the plug-in in the
            // operation service and its config folder.
            var pluginName = Path.GetFileNameWithoutExtension(pluginPath);
            var hall = new RestaurantSection("Зал");
            var terrace = new RestaurantSection("Летняя веранда");
            var terminal = new Terminal(new Guid("7d3f2a10-5c1e-4b8a-9f0d-2e6c4a1b3d01"), "Касса 1");
            // The group is built with the hall only, so the terrace is a section outside the host
            // group.
            var group = new TerminalsGroup(new Guid("7d3f2a10-5c1e-4b8a-9f0d-2e6c4a1b3d02"), "Ресторан на Садовой", terminal, hall);
            var restaurant = new Restaurant
            {
                Name = "Ресторан на Садовой", CompanyName = "ООО «Пример»", Address = "Москва, Садовая ул., 1", CrmId = 1001,
                TaxId = "7700000000", IikoUid = "000-001", DepartmentCode = "01", DepartmentId = new Guid("7d3f2a10-5c1e-4b8a-9f0d-2e6c4a1b3d03"),
                LegalName = "ООО «Пример»", LegalAddress = "Москва, Садовая ул., 1", RegistrationNumber = "1027700000000"
            };
            var operations = new InMemoryOperationService(restaurant, terminal, group, pluginName, 0);
            operations.AddProduct(new Product("1001", "Капучино", true, hall));
            operations.AddProduct(new Product("1002", "Чизкейк", true, hall, terrace));
            // Two products carry the article 1001, and Лимонад (2001) sits only on the terrace.
            operations.AddProduct(new Product("1001", "Капучино (старая карточка)", true, hall));
            operations.AddProduct(new Product("2001", "Лимонад", true, terrace));
            operations.AddOrder(new Order(1));
            operations.AddUser("1234");

            // PluginContext is filled before Activator.CreateInstance below, so the plug-in's
            // constructor already finds the services, log and config path.
            PluginContext.Operations = operations;
            PluginContext.Notifications = new InMemoryNotificationService();
            PluginContext.Log = new ConsoleLog();
            PluginContext.FrontVersion = "8.0 (stand-in)";
            // On Linux under mono this is for example /tmp/FrontHost/PluginConfigs/ExamplePlugin;
            // CreateDirectory leaves an existing folder as it is.
            PluginContext.ConfigsDirectoryPath = Path.Combine(Path.GetTempPath(), "FrontHost", "PluginConfigs", pluginName);
            Directory.CreateDirectory(PluginContext.ConfigsDirectoryPath);

            // Only public types count, and Single throws when none or more than one is a concrete
            // IFrontPlugin; in the example only ExamplePlugin matches, since ExampleFrontPlugin
            // implements the SDK's own IFrontPlugin.
            var pluginType = Assembly.LoadFrom(pluginPath).GetExportedTypes()
                .Single(type => typeof(IFrontPlugin).IsAssignableFrom(type) && !type.IsAbstract);
            Console.WriteLine($"[Host] Запуск плагина {pluginType.FullName}");

            // Dispose at the end of using is what stops the plug-in, and it runs even if the wait
            // below throws.
            using (var plugin = (IFrontPlugin)Activator.CreateInstance(pluginType))
            {
                if (args.Length > 1)
                {
                    // With a seconds argument such as "30" the host sleeps 30 s and shows no menu.
                    Thread.Sleep(TimeSpan.FromSeconds(int.Parse(args[1])));
                }
                else
                {
                    // Меню плагинов iikoFront: номер кнопки — нажать её, пустая строка — остановить плагин
                    var menu = operations.PluginsMenu.ToList();
                    // The menu is copied once, so buttons added later are not listed; entry i is
                    // shown as number i + 1.
                    for (var i = 0; i < menu.Count; i++)
                    {
                        Console.WriteLine($"[Host] Меню плагинов, {i + 1}: {menu[i].Key}");
                    }

                    Console.WriteLine("[Host] Плагин работает, номер кнопки меню — нажать, Enter — остановить");
                    string line;
                    // Input ends on an empty line or end of input; "2" presses menu[1], while
                    // text, 0 or a number past the list is ignored.
                    while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                    {
                        if (int.TryParse(line, out var number) && number >= 1 && number <= menu.Count)
                        {
                            menu[number - 1].Value();
                        }
                    }
                }

                // The counts are printed before and after Dispose so that the output shows whether
                // the plug-in removed its processors when stopped.
                Console.WriteLine($"[Host] Зарегистрировано платёжных систем: {operations.PaymentProcessors.Count}, обработчиков чеков: {operations.ChequeTaskProcessors.Count}");
                Console.WriteLine("[Host] Остановка плагина");
            }

            Console.WriteLine($"[Host] Плагин остановлен; платёжных систем: {operations.PaymentProcessors.Count}, обработчиков чеков: {operations.ChequeTaskProcessors.Count}");
            return 0;
        }

        /// <summary>
        /// Журнал iikoFront в консоль.
        /// </summary>
        private sealed class ConsoleLog : ILog
        {
            public void Info(string message) => Write("INFO ", message);

            public void Warn(string message) => Write("WARN ", message);

            public void Error(string message) => Write("ERROR", message);

            /// <summary>
            /// The exception text, stack included, follows the message in parentheses.
            /// </summary>
            public void Error(string message, Exception exception) => Write("ERROR", $"{message} ({exception})");

            private static void Write(string level, string message)
            {
                // Levels are padded to five characters ("INFO ", "WARN ") so that the messages
                // line up.
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
            }
        }
    }
}
