/*
 * A singleton version provider that passes the simple name of its own assembly to the
 * VersionProvider base.
 */
using Calabash.Common;
using Calabash.UI.Common;
using System.Reflection;

namespace obsplus.UI
{
    [Inject(LifetimeType.Singleton)]
    public class AppVersionProvider : VersionProvider
    {
        public AppVersionProvider(IApplicationHostConfigure hostConfigure) : base(typeof(AppVersionProvider).Assembly.GetName().Name)
        {

        }
    }
}
