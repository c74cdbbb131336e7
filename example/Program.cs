// The app's part: creates devices through the plug-in's factory and calls them from lines typed on
// standard input: "<device type> <method> [arguments...]", or "lookup <interface>".
// Usage: dotnet run --project example -- <wifi|ethernet|bluetooth> <host[:port] or MAC> [bgate|direct]
using System.Reflection;
using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;

// These lines sit outside the try below, so an unknown interface word ends the program before any
// input is read.
var interfaceType = ParseInterface(args.Length > 0 ? args[0] : "wifi");
var address = args.Length > 1 ? args[1] : "127.0.0.1:9100";
var mode = args.Length > 2 && args[2].ToLowerInvariant() == "direct" ? MPosCommandMode.MPOS_COMMAND_MODE_DIRECT : MPosCommandMode.MPOS_COMMAND_MODE_BGATE;
var factory = new MPosDeviceFactoryImplementation();
// Holds one device per type, created on first use by GetDevice and reused, so later lines reach
// the same configured object and its event handlers are attached only once.
var devices = new Dictionary<MPosDeviceType, MPosControllerDevices>();

Console.WriteLine($"interface {interfaceType}, address {address}, mode {mode}");
string line;
// The loop ends when standard input ends, because ReadLine then returns null.
while ((line = Console.ReadLine()) != null)
{
    // Empty entries are dropped, so repeated spaces never produce empty arguments.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith("#")) continue;
    try
    {
        if (words[0] == "lookup")
        {
            await Lookup(ParseInterface(words.Length > 1 ? words[1] : "ethernet"));
            continue;
        }
        if (words.Length < 2) throw new ArgumentException("expected: <device type> <method> [arguments...]");
        var device = GetDevice(ParseDeviceType(words[0]));
        var result = await Call(device, words[1], words.Skip(2).ToArray());
        Console.WriteLine($"{words[0]} {words[1]} returned {Show(result)}");
    }
    catch (Exception e)
    {
        // Reflection wraps the called method's exception in a TargetInvocationException, so the
        // inner message is shown; an error never stops the loop.
        Console.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException : e).Message);
    }
}

MPosControllerDevices GetDevice(MPosDeviceType type)
{
    if (devices.TryGetValue(type, out var device)) return device;
    device = factory.createDevice(type);
    device.dataEvent += data => Console.WriteLine($"{type} dataEvent: {Show(data)}");
    device.statusUpdateEvent += status => Console.WriteLine($"{type} statusUpdateEvent: 0x{status:X}");
    // The command-line interface, address and mode are applied only once, when the device is
    // created.
    device.selectInterface((int)interfaceType, address);
    device.selectCommandMode((int)mode);
    return devices[type] = device;
}

async Task Lookup(MPosInterfaceType type)
{
    int result = await MposLookupImplementation.Instance.refreshDevicesList((int)type);
    Console.WriteLine($"lookup {type} returned {result}");
    // A null list is shown as an empty one.
    foreach (var info in MposLookupImplementation.Instance.getDeviceList((int)type) ?? new())
        Console.WriteLine($"  {info.Name}  MAC {info.MacAddress}  address {info.Address}");
}

async Task<object> Call(MPosControllerDevices device, string name, string[] words)
{
    // Keeps only methods with this name that are declared on interfaces, and tries the one with
    // the most parameters first.
    var methods = new[] { device.GetType() }.Concat(device.GetType().GetInterfaces())
        .SelectMany(t => t.GetMethods()).Where(m => m.Name == name && m.DeclaringType.IsInterface)
        .OrderByDescending(m => m.GetParameters().Length).ToList();
    if (methods.Count == 0) throw new ArgumentException($"{device.GetType().Name} has no method {name}");
    foreach (var method in methods)
    {
        var parameters = method.GetParameters();
        // Words map to parameters by position; an overload is skipped if there are more words than
        // parameters, or if a parameter past the words has no default and is not a delegate.
        if (words.Length > parameters.Length || parameters.Skip(words.Length).Any(p => !p.HasDefaultValue && !IsDelegate(p.ParameterType))) continue;
        var values = new object[parameters.Length];
        bool fits = true;
        for (int i = 0; i < parameters.Length && fits; i++)
        {
            // A delegate parameter always gets a printing callback, even when a word sits at its
            // position. Printer throws for other delegate types, and that exception leaves Call
            // without trying further overloads.
            if (IsDelegate(parameters[i].ParameterType)) values[i] = Printer(parameters[i].ParameterType, name);
            else if (i < words.Length) fits = TryConvert(words[i], parameters[i].ParameterType, out values[i]);
            else values[i] = parameters[i].DefaultValue;
        }
        if (!fits) continue;
        for (int i = 0; i < parameters.Length; i++)
            if (parameters[i].ParameterType == typeof(object) && values[i] is string path) values[i] = await LoadImage(path);
        var result = method.Invoke(device, values);
        if (result is Task task)
        {
            await task;
            // The task is awaited first, and then its Result is read through reflection because
            // its generic type is not known here; without that property the result is null.
            result = task.GetType().GetProperty("Result")?.GetValue(task);
        }
        return result;
    }
    throw new ArgumentException($"no form of {name} takes these arguments");
}

static bool IsDelegate(Type type) => typeof(Delegate).IsAssignableFrom(type);

static Delegate Printer(Type type, string name)
{
    if (type == typeof(Action<string>)) return new Action<string>(v => Console.WriteLine($"{name} delivered: {v}"));
    if (type == typeof(Action<int>)) return new Action<int>(v => Console.WriteLine($"{name} delivered: {v}"));
    throw new ArgumentException("no printer for " + type);
}

static bool TryConvert(string word, Type type, out object value)
{
    value = null;
    // Underscores become spaces because spaces split words, and a typed \n becomes a newline, so
    // "a_b\n" gives "a b" and a line break. For byte[], "0x1B40" gives bytes 1B 40, and
    // Convert.FromHexString throws on bad hex. Any other type, or a failed parse, leaves value
    // null, so the method returns false.
    if (type == typeof(string)) value = word.Replace("\\n", "\n").Replace('_', ' ');
    else if (type == typeof(object)) value = word;
    else if (type == typeof(bool) && bool.TryParse(word, out var b)) value = b;
    else if (type == typeof(char) && word.Length == 1) value = word[0];
    else if (type == typeof(int) && int.TryParse(word, out var i)) value = i;
    else if (type == typeof(uint) && uint.TryParse(word, out var u)) value = u;
    else if (type == typeof(byte[])) value = word.StartsWith("0x") ? Convert.FromHexString(word.Substring(2)) : System.Text.Encoding.ASCII.GetBytes(word.Replace('_', ' '));
    return value != null;
}

static async Task<object> LoadImage(string path)
{
    // A "uri:" prefix gives a BitmapImage built from the file's full path; any other path is
    // opened and decoded into a WriteableBitmap.
    if (path.StartsWith("uri:")) return new BitmapImage(new Uri(Path.GetFullPath(path.Substring(4))));
    var file = await StorageFile.GetFileFromPathAsync(Path.GetFullPath(path));
    using var stream = await file.OpenAsync(FileAccessMode.Read);
    var bitmap = new WriteableBitmap(1, 1);
    await bitmap.SetSourceAsync(stream);
    return bitmap;
}

// Byte arrays print as hex plus their printable ASCII, with a dot for anything else, so { 0x48,
// 0x0A } prints as 48 0A "H.".
static string Show(object value) => value switch
{
    null => "(none)",
    int[] numbers => string.Join(", ", numbers),
    byte[] bytes => BitConverter.ToString(bytes).Replace('-', ' ') + " \"" + new string(bytes.Select(c => c >= 32 && c < 127 ? (char)c : '.').ToArray()) + "\"",
    _ => value.ToString(),
};

// "wifi" becomes MPOS_INTERFACE_WIFI, and Enum.Parse throws on an unknown name.
static MPosInterfaceType ParseInterface(string word) => Enum.Parse<MPosInterfaceType>("MPOS_INTERFACE_" + word.ToUpperInvariant());

// Apart from the three aliases, "_label" is removed and the word is upper-cased, so "x_label"
// parses as MPOS_DEVICE_X.
static MPosDeviceType ParseDeviceType(string word) => word.ToLowerInvariant() switch
{
    "label" => MPosDeviceType.MPOS_DEVICE_LABEL_PRINTER,
    "dallas" => MPosDeviceType.MPOS_DEVICE_DALLAS_KEY,
    "serial" => MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL,
    _ => Enum.Parse<MPosDeviceType>("MPOS_DEVICE_" + word.Replace("_label", "").ToUpperInvariant()),
};
