namespace PropertyChanged;

/// <summary>
/// Properties decorated with the <see cref="DoNotNotifyAttribute"/> will not be evaluated for
/// <see cref="System.ComponentModel.INotifyPropertyChanged"/> purposes.
/// </summary>
internal sealed class DoNotNotifyAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DoNotNotifyAttribute"/> class.
    /// </summary>
    public DoNotNotifyAttribute()
    {
    }
}
