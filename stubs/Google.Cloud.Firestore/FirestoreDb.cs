// Stand-in for the Google.Cloud.Firestore client library, which the package registry does not serve:
// only the members PetRescueAPP calls. The documents live in this process (DocumentStore) and persist
// to the JSON file that FIRESTORE_STANDIN_FILE names; clients of one project id share them.
namespace Google.Cloud.Firestore;

public sealed class FirestoreDb
{
    private readonly DocumentStore _store;

    private FirestoreDb(DocumentStore store) => _store = store;

    public static FirestoreDb Create(string projectId) => new FirestoreDb(DocumentStore.ForProject(projectId));

    public CollectionReference Collection(string path) => new CollectionReference(_store, path);
}

public sealed class CollectionReference : Query
{
    private const string IdCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    internal CollectionReference(DocumentStore store, string path) : base(store, path) { }

    /// <summary>A reference to a new document with a random 20-character id.</summary>
    public DocumentReference Document() =>
        new DocumentReference(Store, Collection, System.Security.Cryptography.RandomNumberGenerator.GetString(IdCharacters, 20));
}

public sealed class DocumentReference
{
    private readonly DocumentStore _store;
    private readonly string _collection;

    internal DocumentReference(DocumentStore store, string collection, string id)
    {
        _store = store;
        _collection = collection;
        Id = id;
    }

    public string Id { get; }

    /// <summary>Replaces the whole document; values are stored as the service types them.</summary>
    public Task SetAsync(IDictionary<string, object> documentData)
    {
        _store.Set(_collection, Id, documentData.ToDictionary(field => field.Key, field => Values.Normalize(field.Value)));
        return Task.CompletedTask;
    }
}
