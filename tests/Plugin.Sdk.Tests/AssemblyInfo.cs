using Xunit;

// Тесты делят RabbitMQ, облачную заглушку и файл context устройства: выполняем их по одному
[assembly: CollectionBehavior(DisableTestParallelization = true)]
