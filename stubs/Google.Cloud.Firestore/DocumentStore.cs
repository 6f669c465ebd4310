// Stand-in for the Google.Cloud.Firestore client library (see FirestoreDb.cs): the documents of every
// project, shared by all clients in the process. When FIRESTORE_STANDIN_FILE names a file, they are
// read from it at first use and written back after each change; unset, they stay in memory.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Google.Cloud.Firestore;

internal sealed class DocumentStore
{
    private const string FileVariable = "FIRESTORE_STANDIN_FILE";
    private const string Header = "// Stand-in Firestore data (stubs/Google.Cloud.Firestore), not the real service: project id,\n" +
                                  "// collection, document id, fields. A timestamp is {\"timestamp\": \"ISO 8601 UTC\"}.\n";
    private static readonly object Gate = new();
    private static Dictionary<string, DocumentStore> _projects;

    private readonly Dictionary<string, SortedDictionary<string, Dictionary<string, object>>> _collections = new();

    public static DocumentStore ForProject(string projectId)
    {
        lock (Gate)
        {
            _projects ??= Load(Environment.GetEnvironmentVariable(FileVariable));
            if (!_projects.TryGetValue(projectId, out var store))
                _projects[projectId] = store = new DocumentStore();
            return store;
        }
    }

    /// <summary>Snapshots share the stored fields: Set replaces a document's fields and never changes them.</summary>
    public IReadOnlyList<DocumentSnapshot> Documents(string collection)
    {
        lock (Gate)
        {
            return _collections.TryGetValue(collection, out var documents)
                ? documents.Select(document => new DocumentSnapshot(document.Key, document.Value)).ToList()
                : [];
        }
    }

    public void Set(string collection, string id, Dictionary<string, object> data)
    {
        lock (Gate)
        {
            if (!_collections.TryGetValue(collection, out var documents))
                _collections[collection] = documents = new SortedDictionary<string, Dictionary<string, object>>(StringComparer.Ordinal);
            documents[id] = data;
            Save(Environment.GetEnvironmentVariable(FileVariable));
        }
    }

    private static Dictionary<string, DocumentStore> Load(string path)
    {
        var projects = new Dictionary<string, DocumentStore>();
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return projects;
        using var json = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
        foreach (var project in json.RootElement.EnumerateObject())
        {
            var store = projects[project.Name] = new DocumentStore();
            foreach (var collection in project.Value.EnumerateObject())
            {
                var documents = store._collections[collection.Name] = new SortedDictionary<string, Dictionary<string, object>>(StringComparer.Ordinal);
                foreach (var document in collection.Value.EnumerateObject())
                    documents[document.Name] = document.Value.EnumerateObject().ToDictionary(field => field.Name, field => Read(field.Value));
            }
        }
        return projects;
    }

    private static object Read(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number => value.TryGetInt64(out long integer) ? (object)integer : value.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null => null,
        JsonValueKind.Object when value.TryGetProperty("timestamp", out var time) =>
            Timestamp.FromUtc(DateTime.Parse(time.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)),
        _ => throw new InvalidDataException($"Unsupported value in the stand-in data file: {value}")
    };

    private static void Save(string path)
    {
        if (string.IsNullOrEmpty(path))
            return;
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
        {
            writer.WriteStartObject();
            foreach (var (projectId, store) in _projects)
            {
                writer.WriteStartObject(projectId);
                foreach (var (collection, documents) in store._collections)
                {
                    writer.WriteStartObject(collection);
                    foreach (var (id, fields) in documents)
                    {
                        writer.WriteStartObject(id);
                        foreach (var (name, value) in fields)
                        {
                            writer.WritePropertyName(name);
                            Write(writer, value);
                        }
                        writer.WriteEndObject();
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
            }
            writer.WriteEndObject();
        }
        File.WriteAllText(path, Header + Encoding.UTF8.GetString(buffer.ToArray()) + "\n");
    }

    private static void Write(Utf8JsonWriter writer, object value)
    {
        switch (value)
        {
            case null: writer.WriteNullValue(); break;
            case string text: writer.WriteStringValue(text); break;
            case bool flag: writer.WriteBooleanValue(flag); break;
            case long integer: writer.WriteNumberValue(integer); break;
            // A double keeps its decimal point, so it reads back as a double and not as an integer.
            case double real:
                string number = real.ToString("R", CultureInfo.InvariantCulture);
                writer.WriteRawValue(number.Contains('.') || number.Contains('E') ? number : number + ".0");
                break;
            case Timestamp time:
                writer.WriteStartObject();
                writer.WriteString("timestamp", time.ToString());
                writer.WriteEndObject();
                break;
        }
    }
}

/// <summary>Field values as the service types them, and their order.</summary>
internal static class Values
{
    /// <summary>
    /// Lists and dictionaries throw here, whereas the real client library stores them as Firestore
    /// arrays and maps.
    /// </summary>
    public static object Normalize(object value) => value switch
    {
        null or string or bool or long or double or Timestamp => value,
        int or short or byte or sbyte or uint or ushort => Convert.ToInt64(value),
        float or decimal => Convert.ToDouble(value),
        _ => throw new ArgumentException($"Unsupported field value type: {value.GetType()}")
    };

    /// <summary>Across types the service's order: null, booleans, numbers, timestamps, strings.</summary>
    public static int Compare(object a, object b)
    {
        int byType = Rank(a).CompareTo(Rank(b));
        if (byType != 0)
            return byType;
        // Strings compare here by UTF-16 code units, whereas the service orders them by their
        // UTF-8 bytes, so a character above U+FFFF sorts before one in U+E000–U+FFFF here and
        // after it on the service.
        return (a, b) switch
        {
            (bool x, bool y) => x.CompareTo(y),
            (string x, string y) => string.CompareOrdinal(x, y),
            (Timestamp x, Timestamp y) => x.CompareTo(y),
            (long x, long y) => x.CompareTo(y),
            (null, null) => 0,
            _ => Convert.ToDouble(a).CompareTo(Convert.ToDouble(b))
        };
    }

    private static int Rank(object value) => value switch
    {
        null => 0,
        bool => 1,
        long or double => 2,
        Timestamp => 3,
        _ => 4
    };
}
