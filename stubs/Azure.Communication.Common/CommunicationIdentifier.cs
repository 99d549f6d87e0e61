// Stand-in for the Azure.Communication.Common package: communication identifiers compared by raw id.
namespace Azure.Communication;

/// <summary>
/// This stub has no static FromRawId, which the library provides to turn a raw id into an
/// identifier.
/// </summary>
public abstract class CommunicationIdentifier : IEquatable<CommunicationIdentifier>
{
    public abstract string RawId { get; }

    public bool Equals(CommunicationIdentifier? other) => other is not null && RawId == other.RawId;

    public override bool Equals(object? obj) => obj is CommunicationIdentifier other && Equals(other);

    public override int GetHashCode() => RawId.GetHashCode();

    public override string ToString() => RawId;

    public static bool operator ==(CommunicationIdentifier? left, CommunicationIdentifier? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(CommunicationIdentifier? left, CommunicationIdentifier? right) => !(left == right);
}

public class CommunicationUserIdentifier : CommunicationIdentifier
{
    public CommunicationUserIdentifier(string id)
    {
        ArgumentException.ThrowIfNullOrEmpty(id);
        Id = id;
    }

    public string Id { get; }

    public override string RawId => Id;
}
