using System;

namespace Calabash.Common
{
    public enum LifetimeType
    {
        Singleton,
        InstancePerDependency
    }

    /// <summary>
    /// Marks a type that BuilderHelper registers in the container as itself and its interfaces,
    /// keyed by Key as KeyType when both are set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class InjectAttribute : Attribute
    {
        public InjectAttribute(LifetimeType lifetime, Type keyType = null, string key = null)
        {
            Lifetime = lifetime;
            KeyType = keyType;
            Key = key;
        }

        public LifetimeType Lifetime { get; }
        public Type KeyType { get; }
        public string Key { get; }
    }
}
