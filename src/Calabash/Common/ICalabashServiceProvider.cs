using System;
using System.Collections.Generic;

namespace Calabash.Common
{
    public interface ICalabashServiceProvider
    {
        T GetService<T>();
        T GetService<T>(string key);
        object GetService(Type serviceType);
        IEnumerable<object> GetServices(Type serviceType);
        IEnumerable<T> GetServices<T>();
    }

    public interface ICalabashApplication
    {
        ICalabashServiceProvider ServiceProvider { get; }
        int Run();
        void Shutdown(int exitCode);
    }
}
