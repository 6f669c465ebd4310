// Stand-in for the Google.Cloud.Firestore client library (see FirestoreDb.cs): queries run on the
// in-process documents with the service's rules for equality filters, descending order, limit and
// start-after cursors.
namespace Google.Cloud.Firestore;

public class Query
{
    private readonly (string Field, object Value)[] _filters = [];
    private string _orderByDescending;
    private int? _limit;
    private DocumentSnapshot _startAfter;

    internal Query(DocumentStore store, string collection)
    {
        Store = store;
        Collection = collection;
    }

    private Query(Query source, (string, object)[] filters) : this(source.Store, source.Collection)
    {
        _filters = filters;
        _orderByDescending = source._orderByDescending;
        _limit = source._limit;
        _startAfter = source._startAfter;
    }

    private protected DocumentStore Store { get; }
    private protected string Collection { get; }

    public Query WhereEqualTo(string fieldPath, object value) => new Query(this, [.. _filters, (fieldPath, Values.Normalize(value))]);

    public Query OrderByDescending(string fieldPath) => new Query(this, _filters) { _orderByDescending = fieldPath };

    public Query Limit(int limit) => new Query(this, _filters) { _limit = limit };

    public Query StartAfter(DocumentSnapshot snapshot) => new Query(this, _filters) { _startAfter = snapshot };

    public Task<QuerySnapshot> GetSnapshotAsync()
    {
        // Any mix of equality filters and order runs here. The real service needs a composite
        // index for an equality filter combined with an order on another field, and fails the
        // query without one.
        var documents = Store.Documents(Collection)
            .Where(document => _filters.All(filter => document.Data.TryGetValue(filter.Field, out var value) && Values.Compare(value, filter.Value) == 0))
            .Where(document => _orderByDescending == null || document.Data.ContainsKey(_orderByDescending))
            .Where(document => _startAfter == null || ComparePositions(document, _startAfter) > 0)
            .Order(Comparer<DocumentSnapshot>.Create(ComparePositions))
            .Take(_limit ?? int.MaxValue);
        return Task.FromResult(new QuerySnapshot(documents.ToList()));
    }

    /// <summary>Query order: the ordered field, then the document id in the same direction.</summary>
    private int ComparePositions(DocumentSnapshot a, DocumentSnapshot b)
    {
        if (_orderByDescending == null)
            return string.CompareOrdinal(a.Id, b.Id);
        a.Data.TryGetValue(_orderByDescending, out var first);
        b.Data.TryGetValue(_orderByDescending, out var second);
        int byField = Values.Compare(second, first);
        return byField != 0 ? byField : string.CompareOrdinal(b.Id, a.Id);
    }
}

public sealed class QuerySnapshot
{
    internal QuerySnapshot(IReadOnlyList<DocumentSnapshot> documents) => Documents = documents;

    public IReadOnlyList<DocumentSnapshot> Documents { get; }

    public int Count => Documents.Count;
}

public sealed class DocumentSnapshot
{
    internal DocumentSnapshot(string id, IReadOnlyDictionary<string, object> data)
    {
        Id = id;
        Data = data;
    }

    public string Id { get; }

    internal IReadOnlyDictionary<string, object> Data { get; }

    public Dictionary<string, object> ToDictionary() => new Dictionary<string, object>(Data);
}
