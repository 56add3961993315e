/*
 * Supplies application-wide resource dictionaries by forwarding to a manifest-resource provider
 * built over this assembly with the "resource" and "styles" arguments. App.AddResourceDictionary
 * merges whatever the registered IResourceDictionaryProvider services yield.
 */
using Calabash.Common;
using Calabash.UI;
using Calabash.UI.Common;
using System.Collections.Generic;
using System.Reflection;

namespace bgm.UI
{
    [Inject(LifetimeType.Singleton)]
    class GlobalResourceDictionariesProvider : IResourceDictionaryProvider
    {
        private readonly IResourceDictionaryProvider internal_provider;
        /// <summary>
        /// Each read forwards to the inner provider; nothing is cached here.
        /// </summary>
        public IEnumerable<System.Windows.ResourceDictionary> Resources { get => internal_provider.Resources; }

        public GlobalResourceDictionariesProvider()
        {
            internal_provider = new Internal_ManifestResourceDictionariesProvider();
        }

        class Internal_ManifestResourceDictionariesProvider : ManifestResourceDictionariesProvider
        {
            internal Internal_ManifestResourceDictionariesProvider() : base(new[] { typeof(GlobalResourceDictionariesProvider).Assembly }, "resource", "styles")
            {
            }
        }
    }
}
