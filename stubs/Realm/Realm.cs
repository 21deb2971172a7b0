// Stand-in for the Realm package (Realms): keeps every object of a realm in memory and writes them
// all to one JSON file (default.realm in LocalApplicationData) when a write or transaction ends;
// GetInstance reads that file back, so the objects outlive the process.
using System.Reflection;
using System.Text.Json;

namespace Realms;

public class Realm
{
    private readonly string _path;
    private readonly ulong _schemaVersion;
    private readonly List<RealmObject> _objects = new();

    private Realm(RealmConfiguration config)
    {
        _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "default.realm");
        _schemaVersion = config.SchemaVersion;
        if (!File.Exists(_path))
        {
            return;
        }

        using var document = JsonDocument.Parse(File.ReadAllText(_path));
        var storedVersion = document.RootElement.GetProperty("SchemaVersion").GetUInt64();
        if (storedVersion > _schemaVersion)
        {
            throw new InvalidOperationException($"The realm file has schema version {storedVersion}, above {_schemaVersion}");
        }

        if (storedVersion < _schemaVersion)
        {
            config.MigrationCallback?.Invoke(new Migration(), storedVersion);
        }

        foreach (var group in document.RootElement.GetProperty("Objects").EnumerateObject())
        {
            var type = Type.GetType(group.Name, throwOnError: true)!;
            foreach (var element in group.Value.EnumerateArray())
            {
                var obj = (RealmObject)Activator.CreateInstance(type)!;
                foreach (var property in PersistedProperties(type))
                {
                    if (element.TryGetProperty(property.Name, out var value))
                    {
                        property.SetValue(obj, value.Deserialize(property.PropertyType));
                    }
                }

                obj.Manage();
                _objects.Add(obj);
            }
        }
    }

    public static Realm GetInstance(RealmConfiguration config) => new(config);

    public IQueryable<T> All<T>() where T : RealmObject => _objects.OfType<T>().ToList().AsQueryable();

    public T Find<T>(string primaryKey) where T : RealmObject =>
        _objects.OfType<T>().FirstOrDefault(o => Equals(PrimaryKeyOf(o), primaryKey));

    /// <summary>
    /// Copies an unmanaged object's values in and makes it managed. Adding an object this realm
    /// already holds does nothing; another object with the same primary key is refused.
    /// </summary>
    public void Add(RealmObject obj)
    {
        if (_objects.Contains(obj))
        {
            return;
        }

        var key = PrimaryKeyOf(obj);
        if (key != null && _objects.Any(o => o.GetType() == obj.GetType() && Equals(PrimaryKeyOf(o), key)))
        {
            throw new InvalidOperationException($"An object of type {obj.GetType().Name} with primary key {key} already exists");
        }

        obj.Manage();
        _objects.Add(obj);
    }

    public void Remove(RealmObject obj) => _objects.Remove(obj);

    public void RemoveAll<T>() where T : RealmObject => _objects.RemoveAll(o => o is T);

    public void Write(Action action)
    {
        action();
        Save();
    }

    public T Write<T>(Func<T> function)
    {
        var result = function();
        Save();
        return result;
    }

    public Transaction BeginWrite() => new(this);

    internal void Save()
    {
        var groups = _objects.GroupBy(o => o.GetType()).ToDictionary(
            g => $"{g.Key.FullName}, {g.Key.Assembly.GetName().Name}",
            g => g.Select(o => PersistedProperties(g.Key).ToDictionary(p => p.Name, p => p.GetValue(o))).ToList());
        File.WriteAllText(_path, JsonSerializer.Serialize(new { SchemaVersion = _schemaVersion, Objects = groups }));
    }

    /// <summary>
    /// As with Realm, the persisted properties are the public ones with both a getter and a setter.
    /// </summary>
    private static IEnumerable<PropertyInfo> PersistedProperties(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.DeclaringType != typeof(RealmObject) && p.GetIndexParameters().Length == 0);

    private static object PrimaryKeyOf(RealmObject obj) =>
        obj.GetType().GetProperties().FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute)))?.GetValue(obj);
}

public class RealmConfiguration
{
    public ulong SchemaVersion { get; set; }

    public Action<Migration, ulong> MigrationCallback { get; set; }
}

public class Migration
{
}

/// <summary>
/// Ends a write begun with BeginWrite: Commit saves the realm.
/// </summary>
public sealed class Transaction : IDisposable
{
    private readonly Realm _realm;

    internal Transaction(Realm realm) => _realm = realm;

    public void Commit() => _realm.Save();

    public void Dispose()
    {
    }
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class PrimaryKeyAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.All)]
public sealed class PreserveAttribute : Attribute
{
}
