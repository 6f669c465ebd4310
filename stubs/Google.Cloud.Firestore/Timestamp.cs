// Stand-in for the Google.Cloud.Firestore client library (see FirestoreDb.cs): a point in time in UTC.
namespace Google.Cloud.Firestore;

public readonly struct Timestamp : IComparable<Timestamp>
{
    private readonly DateTime _utc;

    private Timestamp(DateTime utc) => _utc = utc;

    public static Timestamp GetCurrentTimestamp() => new Timestamp(DateTime.UtcNow);

    internal static Timestamp FromUtc(DateTime utc) => new Timestamp(DateTime.SpecifyKind(utc, DateTimeKind.Utc));

    public DateTime ToDateTime() => _utc;

    public int CompareTo(Timestamp other) => _utc.CompareTo(other._utc);

    public override string ToString() => _utc.ToString("o");
}
