// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package, which is not served here: a behavior
// that attaches to one element, with only the members that Calabash uses.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A piece of behaviour attached to one object through <see cref="Interaction.GetBehaviors"/>.
    /// </summary>
    public abstract class Behavior
    {
        internal abstract void Attach(DependencyObject dependencyObject);

        internal abstract void Detach();
    }

    /// <summary>
    /// A behavior for objects of type T: OnAttached runs once the object is set, OnDetaching
    /// before it is cleared.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        internal override void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        internal override void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }
    }
}
