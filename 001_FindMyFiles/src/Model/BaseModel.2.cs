using System.ComponentModel;
using System.Runtime.CompilerServices;
using FindMyFiles.Helper;

namespace FindMyFiles.Model;

/// <summary>
/// Setters can omit the name because CallerMemberName supplies the calling property's name; calls
/// from any other member must pass it explicitly.
/// </summary>
public class BaseModel : INotifyPropertyChanged
{
    /// <inheritdoc cref="INotifyPropertyChanged"/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Sets the value of a field property if value has changed
    /// </summary>
    /// <typeparam name="T">The type of the property</typeparam>
    /// <param name="storage">The field to store the value in</param>
    /// <param name="value">The new value</param>
    /// <param name="property">Name of the property being changed</param>
    protected bool SetProperty<T>(
        ref T storage,
        T value,
        [CallerMemberName] string? property = null
    )
    {
        // The event is passed as a delegate because only this declaring class can read its backing
        // field; the helper gets the subscriber list as it stands at this call.
        return NotifyPropertyChangedHelper.SetProperty(
            this,
            ref storage,
            value,
            PropertyChanged,
            property
        );
    }

    /// <summary>
    /// Fire the <see cref="PropertyChanged"/> event
    /// </summary>
    /// <param name="property">The name of the property that changed</param>
    protected void InvokePropertyChanged([CallerMemberName] string property = null)
    {
        NotifyPropertyChangedHelper.InvokePropertyChanged(this, PropertyChanged, property);
    }
}
