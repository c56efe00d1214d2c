using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FindMyFiles.Helper
{
    public static class NotifyPropertyChangedHelper
    {
        /// <summary>
        /// The caller must pass its own event delegate, because only the declaring type can raise
        /// an event. Returns false and raises nothing when the value is unchanged.
        /// </summary>
        public static bool SetProperty<T>(this INotifyPropertyChanged npc, ref T storage, T value, PropertyChangedEventHandler eventHandler, [CallerMemberName] string name = null)
        {
            // Reference types without an Equals override compare by reference.
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;

            storage = value;
            InvokePropertyChanged(npc, eventHandler, name);
            return true;
        }

        public static void InvokePropertyChanged(this INotifyPropertyChanged npc, PropertyChangedEventHandler eventHandler, [CallerMemberName] string propertyName = null)
        {
            // A null handler, meaning no subscribers, makes this a no-op.
            eventHandler?.Invoke(npc, new PropertyChangedEventArgs(propertyName));
        }
    }
}
