// Stand-in for the Android phone (stubs/Phone): the device services the app calls, kept in the
// phone's folder so that they last between launches as on a phone. Secure storage is a plain JSON
// file here (no keystore); app package files are the app's Resources/Raw assets in its build output.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace PhoneStandIn;

internal sealed class DeviceServices : ISecureStorage, IFileSystem
{
    private readonly string _storageFile;
    private readonly Dictionary<string, string> _secure;

    public DeviceServices(string folder)
    {
        CacheDirectory = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(folder, "files")).FullName;
        _storageFile = Path.Combine(folder, "secure-storage.json");
        _secure = File.Exists(_storageFile)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_storageFile))
            : new Dictionary<string, string>();
    }

    /// <summary>Makes these the services that MAUI's Essentials hand to the app.</summary>
    public void Install()
    {
        SetDefault(typeof(SecureStorage), "SetDefault", typeof(ISecureStorage));
        SetDefault(typeof(FileSystem), "SetCurrent", typeof(IFileSystem));
    }

    private void SetDefault(Type owner, string method, Type service) =>
        owner.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic, [service]).Invoke(null, [this]);

    public Task<string> GetAsync(string key) => Task.FromResult(_secure.GetValueOrDefault(key));

    public Task SetAsync(string key, string value)
    {
        _secure[key] = value ?? throw new ArgumentNullException(nameof(value));
        Save();
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        bool removed = _secure.Remove(key);
        Save();
        return removed;
    }

    public void RemoveAll()
    {
        _secure.Clear();
        Save();
    }

    private void Save() => File.WriteAllText(_storageFile, JsonSerializer.Serialize(_secure));

    public string CacheDirectory { get; }

    public string AppDataDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackagePath(filename)));

    private static string PackagePath(string filename) => Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", filename);
}
