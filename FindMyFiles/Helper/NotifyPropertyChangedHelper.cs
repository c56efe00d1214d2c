/*
 * Extension methods that let INotifyPropertyChanged classes store a new property value and raise
 * PropertyChanged only when the value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FindMyFiles.Helper
{
    public static class NotifyPropertyChangedHelper
    {
        /// <summary>
        /// The caller passes its own PropertyChanged delegate, since an event can only be raised
        /// inside its declaring class; name defaults to the calling property.
        /// </summary>
        public static bool SetProperty<T>(this INotifyPropertyChanged npc, ref T storage, T value, PropertyChangedEventHandler eventHandler, [CallerMemberName] string name = null)
        {
            // Setting 5 on a field already holding 5 returns false and raises nothing.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;

            npc.InvokePropertyChanged(eventHandler, name);

            return true;
        }

        public static void InvokePropertyChanged(this INotifyPropertyChanged npc, PropertyChangedEventHandler eventHandler, [CallerMemberName] string propertyName = null)
        {
            eventHandler?.Invoke(npc, new PropertyChangedEventArgs(propertyName));
        }
    }
}
