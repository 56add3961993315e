/*
 * Tests for the framework pieces that bgm runs on: MessageBus dispatch by type and priority,
 * first-wins handler registration, LoggerProvider's daily log file and name trimming, and keyed
 * lookups through the Autofac-based service provider. The empty nested classes act only as message
 * types, a handler and a keyed view model. The assembly attribute makes every test class in this
 * assembly run one at a time.
 */
using Autofac;
using Calabash.App.Common;
using Calabash.Common;
using Calabash.UI;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// The bgm tests share config.json beside the test assembly, so the classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bgm.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Ping and Pong are two distinct message types, used to check that dispatch is by type.
        /// </summary>
        class Ping
        {
        }

        class Pong
        {
        }

        class Handler : IWebSocketMessageHandler
        {
        }

        class KeyedViewModel : IViewModel
        {
        }

        [Fact]
        public void MessageBus_RunsOnlyThatTypesHandlers_HigherPriorityFirst()
        {
            IMessageBus bus = new MessageBus();
            var calls = new List<string>();
            // The two handlers with priority 1 must run in the order they were subscribed, after
            // the priority 9999 handler. The Pong handler never runs, even though its priority is
            // the highest.
            bus.Subscre<Ping>(p => calls.Add("low"), 1);
            bus.Subscre<Ping>(p => calls.Add("high"), 9999);
            bus.Subscre<Ping>(p => calls.Add("low again"), 1);
            bus.Subscre<Pong>(p => calls.Add("pong"), 10000);

            bus.Publish(new Ping());

            Assert.Equal(new[] { "high", "low", "low again" }, calls);
        }

        [Fact]
        public void WebSocketRegister_KeepsTheFirstHandlerOfAKey()
        {
            var register = new WebSocketMessageHandlerRegister();
            int changes = 0;
            register.HandklerListChanged += (s, e) => changes++;
            var first = new Handler();

            Assert.True(register.Register("live", first));
            // A second registration under the same key returns false, leaves the first handler in
            // place and raises no change event, so changes stays at 1.
            Assert.False(register.Register("live", new Handler()));

            Assert.Same(first, register.Handklers["live"]);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void LoggerProvider_WritesTheDaysFile_AndSharesLoggersByTrimmedName()
        {
            string data_path = Path.Combine(Path.GetTempPath(), "bgm-tests-" + Guid.NewGuid().ToString("N"));
            ILoggerProvider provider = new LoggerProvider(new AppConfigure(0, data_path));

            // An empty name gives a null logger.
            Assert.Null(provider.GetLogger(""));
            // The first request's spaces must not reach the logger's name.
            Assert.Same(provider.GetLogger(" app"), provider.GetLogger("app"));

            provider.GetLogger("app").Info("started on port {0}", 18080);
            // Flushing makes NLog write the entry before the test reads the file.
            NLog.LogManager.Flush();

            string log_file = Path.Combine(data_path, "logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // FileShare.ReadWrite lets the test open the file even though the logger may still
            // hold it open for writing.
            using (var reader = new StreamReader(new FileStream(log_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("INFO app - started on port 18080", reader.ReadToEnd());
            }
        }

        [Fact]
        public void ServiceProvider_FindsKeyedRegistrations_AndNullForAnUnknownKey()
        {
            // KeyedViewModel is registered under the key "bgm.main" in the Autofac container.
            var factory = new CustomAutofacServiceProviderFactory(builder => builder.RegisterType<KeyedViewModel>().Keyed<IViewModel>("bgm.main"));
            var services = new ServiceCollection();
            // CalabashServiceProvider is registered as a singleton so that the built provider can
            // hand it out.
            services.AddSingleton(typeof(ICalabashServiceProvider), typeof(CalabashServiceProvider));
            var provider = factory.CreateServiceProvider(factory.CreateBuilder(services));
            var calabash_provider = provider.GetRequiredService<ICalabashServiceProvider>();

            Assert.IsType<KeyedViewModel>(calabash_provider.GetService<IViewModel>("bgm.main"));
            // An unknown key returns null instead of throwing.
            Assert.Null(calabash_provider.GetService<IViewModel>("bgm.unknown"));
        }
    }
}
