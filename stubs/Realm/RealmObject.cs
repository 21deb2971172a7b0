// Stand-in for Realm's RealmObject: a managed object keeps its values in the realm's store, read
// and written by name through GetValue and SetValue, and raises PropertyChanged when one changes.
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Realms;

public abstract class RealmObject : INotifyPropertyChanged
{
    private Dictionary<string, object> _values = new();

    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsManaged { get; private set; }

    /// <summary>
    /// Copies the values the object holds while unmanaged into the store, then reads them there.
    /// </summary>
    internal void Manage()
    {
        _values = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.DeclaringType != typeof(RealmObject) && p.GetIndexParameters().Length == 0)
            .ToDictionary(p => p.Name, p => p.GetValue(this));
        IsManaged = true;
    }

    protected T GetValue<T>(string propertyName) =>
        _values.TryGetValue(propertyName, out var value) && value is T typed ? typed : default;

    protected void SetValue(string propertyName, object value)
    {
        _values[propertyName] = value;
        RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// A primary key is set once: a managed object refuses a different value.
    /// </summary>
    protected void SetValueUnique(string propertyName, object value)
    {
        if (!Equals(GetValue<object>(propertyName), value))
        {
            throw new InvalidOperationException($"The primary key {propertyName} of a managed object cannot be changed");
        }
    }

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
