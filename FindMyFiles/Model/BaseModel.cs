/*
 * Base class for models that raise PropertyChanged. Both helpers pass this object and the current
 * PropertyChanged delegate to NotifyPropertyChangedHelper.
 */
using FindMyFiles.Helper;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FindMyFiles.Model
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string property = null) =>
            NotifyPropertyChangedHelper.SetProperty(this, ref storage, value, PropertyChanged, property);

        protected void InvokePropertyChanged([CallerMemberName] string property = null) =>
            NotifyPropertyChangedHelper.InvokePropertyChanged(this, PropertyChanged, property);
    }
}
