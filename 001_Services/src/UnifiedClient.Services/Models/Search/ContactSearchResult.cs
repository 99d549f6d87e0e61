namespace Selrodex.UnifiedClient.Services.Models.Search
{
    /// <summary>
    /// Represents the result of a contact search operation.
    /// </summary>
    public class ContactSearchResult
    {
        /// <summary>
        /// Gets the name of the contact.
        /// </summary>
        public string? Name { get; init; }

        /// <summary>
        /// Gets the email address of the contact.
        /// </summary>
        public string? Email { get; init; }

        /// <summary>
        /// Gets the SIP address of the contact.
        /// </summary>
        public string? SipAddress { get; init; }
    }
}
