/*
 * An init-only contact search result with an optional email, SIP address and name.
 */
namespace Selrodex.UnifiedClient.ViewModels
{
    public class ContactSearchResultDM
    {
        public string? Email { get; init; }
        public string? SipAddress { get; init; }
        public string? Name { get; init; }
    }
}
