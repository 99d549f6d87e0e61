namespace Selrodex.UnifiedClient.Services.Models.Contacts;

/// <summary>Contacts are the same person when their external ids match.</summary>
public class ContactExternalIdComparer : IEqualityComparer<Contact>
{
    public bool Equals(Contact? x, Contact? y) =>
        ReferenceEquals(x, y) || (x != null && y != null && string.Equals(x.ExternalId, y.ExternalId, StringComparison.OrdinalIgnoreCase));

    public int GetHashCode(Contact obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ExternalId ?? string.Empty);
}
