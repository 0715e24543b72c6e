/*
 * Tests external operations passed between plugins on one TestHost. The loyalty plugin registers
 * GetClientTags, and the guest screen plugin checks for it and calls it; in one test a plugin with
 * another number owns the name. The payload goes in as a Guid and the answer comes back as
 * TagsAnswer. The handler receives the payload together with the caller's name, the caller's
 * number and the host terminal id. Disposing the registration removes the operation, and a failing
 * handler gives the caller a default result plus a log entry.
 */
using System;
using System.Linq;
using Plugin.Sdk.Extensions.Operations;
using Resto.Front.Api;
using Xunit;

namespace Plugin.Sdk.Tests.V8
{
    public class ExternalOperationTests
    {
        private const string Service = "GuestScreenLoyalty";
        private const string Operation = "GetClientTags";

        /// <summary>
        /// The typed answer that handlers return and callers receive.
        /// </summary>
        public class TagsAnswer
        {
            public string[] Tags { get; set; }
        }

        private readonly TestHost _host = new TestHost();
        private readonly LogCollector _log = new LogCollector();
        private readonly InMemoryOperationService _loyalty;
        private readonly InMemoryOperationService _guestScreen;

        /// <summary>
        /// Both views share one host and use 1000, which is also the number the callers pass as the
        /// first argument to IsOperationRegistered and CallExternalOperation.
        /// </summary>
        public ExternalOperationTests()
        {
            _loyalty = _host.Operations.ForPlugin("LoyaltyPlugin", 1000);
            _guestScreen = _host.Operations.ForPlugin("GuestScreen", 1000);
        }

        /// <summary>
        /// Guid.Empty is an arbitrary payload; the tests using this helper only check whether a
        /// result comes back or an exception is thrown.
        /// </summary>
        private TagsAnswer Call(bool throwIfRegisteredInOtherPlugin = true) =>
            _guestScreen.CallExternalOperation<Guid, TagsAnswer>(1000, Service, Operation, Guid.Empty, _log.Logger, throwIfRegisteredInOtherPlugin);

        [Fact]
        public void Operation_IsRegistered_CalledWithTypedPayload_AndEndsWhenDisposed()
        {
            (Guid, string, int, Guid) received = default;
            var registration = _loyalty.RegisterExternalOperation<Guid, TagsAnswer>(Service, Operation, call =>
            {
                received = call;
                return new TagsAnswer { Tags = new[] { "vip", $"client-{call.Item1}" } };
            }, _log.Logger, true);

            Assert.True(_guestScreen.IsOperationRegistered(1000, Service, Operation, true));
            var clientId = Guid.NewGuid();
            var answer = _guestScreen.CallExternalOperation<Guid, TagsAnswer>(1000, Service, Operation, clientId, _log.Logger, true);

            Assert.Equal(new[] { "vip", $"client-{clientId}" }, answer.Tags);
            // The tuple holds, in order, the payload, the calling plugin's name, its number and
            // the host terminal id.
            Assert.Equal((clientId, "GuestScreen", 1000, _host.Operations.HostTerminal.Id), received);

            registration.Dispose();
            Assert.False(_guestScreen.IsOperationRegistered(1000, Service, Operation, true));
            // After disposal, the call finds no operation and returns null instead of throwing.
            Assert.Null(Call());
        }

        [Fact]
        public void OperationOfOtherLicenceModule_ThrowsWhenAsked_ElseIsNotUsed()
        {
            // Registers the same service and operation names under number 2000, unlike the 1000
            // that the callers pass.
            var foreign = _host.Operations.ForPlugin("ForeignPlugin", 2000);
            using var registration = foreign.RegisterExternalOperation<Guid, TagsAnswer>(Service, Operation, _ => new TagsAnswer(), _log.Logger, true);

            // With the throw flag set, both the check and the call throw
            // InvalidOperationException. With the flag cleared, the operation is treated as absent
            // and the call returns null.
            Assert.Throws<InvalidOperationException>(() => _guestScreen.IsOperationRegistered(1000, Service, Operation, true));
            Assert.Throws<InvalidOperationException>(() => Call());
            Assert.False(_guestScreen.IsOperationRegistered(1000, Service, Operation, false));
            Assert.Null(Call(throwIfRegisteredInOtherPlugin: false));

            // Занятое имя: исключение или пропуск регистрации, операция остаётся за первым плагином
            Assert.Throws<InvalidOperationException>(() =>
                _loyalty.RegisterExternalOperation<Guid, TagsAnswer>(Service, Operation, _ => null, _log.Logger, true));
            // With the flag false, the duplicate registration is skipped but still returns a
            // disposable. Disposing it must not remove ForeignPlugin's operation, which the next
            // assert checks.
            _loyalty.RegisterExternalOperation<Guid, TagsAnswer>(Service, Operation, _ => null, _log.Logger, false).Dispose();
            Assert.Equal("ForeignPlugin", _host.Operations.GetExternalOperations().Single().PluginName);
        }

        [Fact]
        public void FailingOperation_GivesCallerDefault_AndIsLogged()
        {
            // This handler throws on every call.
            using var registration = _loyalty.RegisterExternalOperation<Guid, TagsAnswer>(Service, Operation,
                _ => throw new InvalidOperationException("loyalty backend is down"), _log.Logger, true);

            // The handler's exception does not reach the caller, which gets null, the default for
            // TagsAnswer. The log holds both the operation name and the original message.
            Assert.Null(Call());
            Assert.True(_log.Contains("Не удалось выполнить операцию \"GetClientTags\""));
            Assert.True(_log.Contains("loyalty backend is down"));
        }
    }
}
