/*
 * Microsoft Graph permission scope names kept as string constants; because they are const, their
 * values are compiled into every assembly that uses them.
 */
namespace Selrodex.UnifiedClient.Services.Models.Identity;

public static class MicrosoftScopes
{
    public const string CalendarsRead = "Calendars.Read";
    public const string FilesReadWriteAll = "Files.ReadWrite.All";
    public const string FilesReadAll = "Files.Read.All";
    public const string SitesSelected = "Sites.Selected";
    public const string MailRead = "Mail.Read";
    public const string UserReadAll = "User.Read.All";
    public const string UserReadBasicAll = "User.ReadBasic.All";
    public const string ApplicationReadAll = "Application.Read.All";
    public const string GroupMemberReadAll = "GroupMember.Read.All";
}
