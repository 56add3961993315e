/*
 * Adapts an IServiceProvider to ICalabashServiceProvider and forwards plain lookups unchanged.
 * Keyed lookups go through Autofac's IIndex, so they depend on the container built by
 * CustomAutofacServiceProviderFactory.
 */
using Autofac.Features.Indexed;
using Calabash.Common;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;


namespace Calabash.App.Common
{
    class CalabashServiceProvider : ICalabashServiceProvider
    {
        private readonly IServiceProvider provider;

        public CalabashServiceProvider(IServiceProvider provider)
        {
            this.provider = provider;
        }

        T ICalabashServiceProvider.GetService<T>()
        {
            return provider.GetService<T>();
        }

        T ICalabashServiceProvider.GetService<T>(string key)
        {
            // Autofac supplies IIndex<string, T>, which covers the registrations made with
            // Keyed(key, typeof(T)) in BuilderHelper.Setup.
            var index = provider.GetService<IIndex<string, T>>();
            if(index.TryGetValue(key, out T value))
            {
                return value;
            }
            // An unknown key returns default(T), which is null for reference types, instead of
            // throwing.
            return default(T);
        }

        object ICalabashServiceProvider.GetService(Type serviceType)
        {
           return  provider.GetService(serviceType);
        }

        IEnumerable<object> ICalabashServiceProvider.GetServices(Type serviceType)
        {
            return provider.GetServices(serviceType);
        }

        IEnumerable<T> ICalabashServiceProvider.GetServices<T>()
        {
            return provider.GetServices<T>();
        }
    }
}
