// Stand-ins for the platform services that Windows supplies and MAUI's platform-free libraries
// leave throwing: preferences in a file of the data folder, the app's folders under it, a Windows
// desktop device, pickers that return the file named by MASTERLINK_PICK (none: the user cancelled),
// and sharing that copies the file into the Shared folder of the data folder and says where.
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;

namespace MasterLink.Host;

internal static class Platform
{
    private static readonly Func<string, FileResult> NewFileResult = ReadableFileResult();

    internal static string DataFolder =>
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

    /// <summary>
    /// MAUI keeps the setters of its platform services internal, so they are set by reflection.
    /// </summary>
    internal static void Install()
    {
        Set(typeof(Preferences), "SetDefault", new HostPreferences());
        Set(typeof(FileSystem), "SetCurrent", new HostFileSystem());
        Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        Set(typeof(FilePicker), "SetDefault", new HostPicker());
        Set(typeof(MediaPicker), "SetDefault", new HostPicker());
        Set(typeof(Share), "SetDefault", new HostShare());
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        DependencyService.Register<IFontNamedSizeService, HostFontNamedSizes>();
    }

    private static void Set(Type service, string setter, object implementation) =>
        service.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new[] { implementation });

    private static FileResult PickedFile()
    {
        var path = Environment.GetEnvironmentVariable("MASTERLINK_PICK");
        return string.IsNullOrEmpty(path) ? null : NewFileResult(path);
    }

    /// <summary>
    /// A FileResult that opens its file: MAUI's platform-free FileResult cannot read, and the
    /// method that reads is internal to MAUI, so the subclass is emitted with access checks off.
    /// </summary>
    private static Func<string, FileResult> ReadableFileResult()
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("MasterLink.Host.Files"), AssemblyBuilderAccess.Run);
        var module = assembly.DefineDynamicModule("MasterLink.Host.Files");
        var attribute = module.DefineType("System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute",
            TypeAttributes.Public, typeof(Attribute));
        var attributeConstructor = attribute.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string) });
        var il = attributeConstructor.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(Attribute).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes)!);
        il.Emit(OpCodes.Ret);
        assembly.SetCustomAttribute(new CustomAttributeBuilder(attribute.CreateType().GetConstructor(new[] { typeof(string) })!,
            new object[] { typeof(FileResult).Assembly.GetName().Name! }));

        var type = module.DefineType("ReadableFileResult", TypeAttributes.Public, typeof(FileResult));
        var constructor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(string) });
        il = constructor.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor(new[] { typeof(string) })!);
        il.Emit(OpCodes.Ret);
        var openRead = type.DefineMethod("PlatformOpenReadAsync", MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig,
            typeof(Task<Stream>), Type.EmptyTypes);
        il = openRead.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(FileBase).GetProperty(nameof(FileBase.FullPath))!.GetMethod!);
        il.Emit(OpCodes.Call, typeof(File).GetMethod(nameof(File.OpenRead), new[] { typeof(string) })!);
        il.Emit(OpCodes.Call, typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(typeof(Stream)));
        il.Emit(OpCodes.Ret);
        type.DefineMethodOverride(openRead, typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic)!);
        var created = type.CreateType();
        return path => (FileResult)Activator.CreateInstance(created, path)!;
    }

    /// <summary>
    /// Preferences in preferences.json of the data folder; setting null removes the key, as MAUI does.
    /// </summary>
    private sealed class HostPreferences : IPreferences
    {
        private static string File => Path.Combine(DataFolder, "preferences.json");

        /// <summary>
        /// Every key is kept in one file and sharedName is ignored here, where MAUI keeps a
        /// separate store for each shared name.
        /// </summary>
        public bool ContainsKey(string key, string sharedName = null) => Read().ContainsKey(key);

        public void Remove(string key, string sharedName = null) => Write(values => values.Remove(key));

        public void Clear(string sharedName = null) => Write(values => values.Clear());

        /// <summary>
        /// Any value JsonSerializer can write is stored here, where MAUI accepts only a fixed set
        /// of simple types and throws for any other.
        /// </summary>
        public void Set<T>(string key, T value, string sharedName = null) => Write(values =>
        {
            if (value is null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = JsonSerializer.SerializeToElement(value);
            }
        });

        public T Get<T>(string key, T defaultValue, string sharedName = null) =>
            Read().TryGetValue(key, out var value) ? value.Deserialize<T>()! : defaultValue;

        private static Dictionary<string, JsonElement> Read() => System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File))!
            : new Dictionary<string, JsonElement>();

        private static void Write(Action<Dictionary<string, JsonElement>> change)
        {
            var values = Read();
            change(values);
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(values));
        }
    }

    private sealed class HostFileSystem : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(DataFolder, "cache")).FullName;

        public string AppDataDirectory => DataFolder;

        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    private sealed class HostDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Model and Manufacturer are fixed here, where MAUI on Windows reads them from the
        /// machine.
        /// </summary>
        public string Model => "Desktop";

        public string Manufacturer => "Host";

        public string Name => Environment.MachineName;

        public string VersionString => Environment.OSVersion.Version.ToString();

        public Version Version => Environment.OSVersion.Version;

        public DevicePlatform Platform => DevicePlatform.WinUI;

        public DeviceIdiom Idiom => DeviceIdiom.Desktop;

        public DeviceType DeviceType => DeviceType.Physical;
    }

    /// <summary>
    /// The file and photo pickers, and the camera: each gives the file MASTERLINK_PICK names.
    /// </summary>
    private sealed class HostPicker : IFilePicker, IMediaPicker
    {
        public bool IsCaptureSupported => true;

        /// <summary>
        /// The options, such as the file types, are ignored here, so whatever file MASTERLINK_PICK
        /// names is returned, where MAUI opens a picker limited by them.
        /// </summary>
        public Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(PickedFile());

        public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) =>
            Task.FromResult<IEnumerable<FileResult>>(PickedFile() is { } file ? new[] { file } : Array.Empty<FileResult>());

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(PickedFile());

        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) =>
            Task.FromResult(PickedFile() is { } file ? new List<FileResult> { file } : new List<FileResult>());

        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(PickedFile());

        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult(PickedFile());

        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => PickPhotosAsync(options);

        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult(PickedFile());
    }

    private sealed class HostShare : IShare
    {
        /// <summary>
        /// The text only goes to the console here, where MAUI opens the Windows share UI.
        /// </summary>
        public Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"Shared text: {request.Text}");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareFileRequest request)
        {
            ShareFile(request.File.FullPath);
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            foreach (var file in request.Files)
            {
                ShareFile(file.FullPath);
            }

            return Task.CompletedTask;
        }

        private static void ShareFile(string path)
        {
            var shared = Path.Combine(Directory.CreateDirectory(Path.Combine(DataFolder, "Shared")).FullName, Path.GetFileName(path));
            File.Copy(path, shared, true);
            Console.WriteLine($"Shared: {shared}");
        }
    }

    /// <summary>
    /// The named font sizes of Windows.
    /// </summary>
    private sealed class HostFontNamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 15.667,
            NamedSize.Small => 18.667,
            NamedSize.Medium => 22.667,
            NamedSize.Large => 32,
            NamedSize.Body => 14,
            NamedSize.Caption => 12,
            NamedSize.Header => 46,
            NamedSize.Subtitle => 20,
            NamedSize.Title => 24,
            _ => 14
        };
    }

    private sealed class HostAppInfo : IAppInfo
    {
        /// <summary>
        /// The names and versions are fixed here, where MAUI reads them from the app's package or
        /// assembly.
        /// </summary>
        public string PackageName => "MasterLink";

        public string Name => "MasterLink";

        public string VersionString => "1.0";

        public Version Version => new(1, 0);

        public string BuildString => "1";

        /// <summary>
        /// The theme is fixed at dark here, where MAUI reports the theme the system asks for.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Dark;

        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;

        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        public void ShowSettingsUI() => Console.WriteLine("Settings of the app opened");
    }
}
