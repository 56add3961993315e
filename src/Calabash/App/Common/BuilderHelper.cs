/*
 * Registers every loaded type marked with InjectAttribute in Autofac, alongside the services from
 * the ASP.NET Core service collection. Initialize loads the named dependency assemblies and fills
 * a static list. CustomAutofacServiceProviderFactory.CreateBuilder later populates the container
 * and calls Setup to register that list. GetStartupServiceTypes picks from the same list the
 * long-lived types whose constructors take an IMessageBus, so Initialize must run before the host
 * builds its container.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Extensions.DependencyInjection;
using Calabash.Common;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using NLog.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calabash.App.Common
{
    /// <summary>
    /// Plugged in through UseServiceProviderFactory: the host calls CreateBuilder, then
    /// CreateServiceProvider on the resulting builder.
    /// </summary>
    class CustomAutofacServiceProviderFactory : IServiceProviderFactory<ContainerBuilder>
    {
        private readonly Action<ContainerBuilder> _configurationAction;

        public CustomAutofacServiceProviderFactory(Action<ContainerBuilder> configurationAction = null)
        {
            // A null action is replaced by a no-op so that CreateBuilder can call it without a
            // check.
            _configurationAction = configurationAction ?? new Action<ContainerBuilder>((builder) => { });
        }

        public ContainerBuilder CreateBuilder(IServiceCollection services)
        {
            var builder = new ContainerBuilder();
            builder.Populate(services);

            _configurationAction(builder);

            // Runs after Populate, so when a service is also in the service collection, Autofac's
            // rule that the last registration wins makes the [Inject] type the default.
            builder.Setup();

            return builder;
        }

        public IServiceProvider CreateServiceProvider(ContainerBuilder containerBuilder)
        {
            if (containerBuilder == null)
                throw new ArgumentNullException(nameof(containerBuilder));

            return new AutofacServiceProvider(containerBuilder.Build());
        }

    }

    static class BuilderHelper
    {
        /// <summary>
        /// Filled by Initialize and read by Setup and GetStartupServiceTypes; shared by the whole
        /// process.
        /// </summary>
        private static List<Item> types = new List<Item>();

        internal static void Initialize(string[] dependency_assemblies)
        {
            if (dependency_assemblies != null)
            {
                foreach (var name in dependency_assemblies)
                {
                    // Loading by name puts these assemblies into the AppDomain so the scan below
                    // sees their types; a name that cannot be loaded throws.
                    System.Reflection.Assembly.Load(name);
                }
            }


            var assemblies = new List<System.Reflection.Assembly>();
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());


            //标记了InjectAttribute的类型
            assemblies.SelectMany(p => p.GetTypes()).Where(p => p.GetCustomAttributes<InjectAttribute>().Any()).ToList()
                .ForEach(p =>
                {
                    var attribute = p.GetCustomAttribute<InjectAttribute>();
                    types.Add(new Item
                    {
                        RegistType = p,
                        Key = attribute.Key,
                        KeyType = attribute.KeyType,
                        Lifetime = attribute.Lifetime
                    });
                });
        }

        private static bool IsDependencyMessageBus(Type type)
        {
            foreach (var ctor in type.GetConstructors().Where(p => p.IsPublic).Where(p => p.GetParameters().Length > 0).ToList())
            {
                // True when a parameter's type can hold an IMessageBus, which includes IMessageBus
                // itself, its base interfaces and object; parameterless constructors are skipped.
                if (ctor.GetParameters().Where(p => p.ParameterType.IsAssignableFrom(typeof(IMessageBus))).Any())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取启动服务，这些服务是被MessageBus所依赖的那些最基础的服务
        /// </summary>
        /// <returns></returns>
        internal static Type[] GetStartupServiceTypes()
        {
            // Keeps types whose lifetime is anything other than InstancePerDependency, for example
            // Singleton, and then only those that pass IsDependencyMessageBus.
            return types.Where(p => p.Lifetime != LifetimeType.InstancePerDependency).Select(p => p.RegistType).Where(p => IsDependencyMessageBus(p)).ToArray();
        }

        internal static void Setup(this ContainerBuilder builder)
        {
            types.ForEach(p =>
            {
                if (p.Lifetime == LifetimeType.InstancePerDependency)
                {
                    //这个是每次访问都是一个新的服务
                    var registration = builder.RegisterType(p.RegistType).AsSelf().AsImplementedInterfaces().InstancePerDependency();

                    // A keyed registration is added only when both a non-empty key and a key type
                    // are set; the type is registered as itself and as its interfaces either way.
                    if (!string.IsNullOrEmpty(p.Key) && p.KeyType != null)
                    {
                        registration.Keyed(p.Key, p.KeyType);
                    }
                }
                else
                {
                    // Every lifetime other than InstancePerDependency becomes one shared instance.
                    var registration = builder.RegisterType(p.RegistType).AsSelf().AsImplementedInterfaces().SingleInstance();

                    if (!string.IsNullOrEmpty(p.Key) && p.KeyType != null)
                    {
                        registration.Keyed(p.Key, p.KeyType);
                    }
                }
            });
        }

        /// <summary>
        /// 存储项
        /// </summary>
        private class Item
        {
            internal Type RegistType;
            internal Type KeyType;
            internal string Key;
            internal LifetimeType Lifetime;
        }

    }
}
