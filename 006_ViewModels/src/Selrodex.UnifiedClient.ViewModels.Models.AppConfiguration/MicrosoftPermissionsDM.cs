namespace Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

/// <summary>Data model of MicrosoftPermissions: the Microsoft Graph permissions the tenant has consented to.</summary>
public class MicrosoftPermissionsDM
{
    public bool FilesReadWriteAll { get; set; }
    public bool FilesReadAll { get; set; }
    public bool SitesSelected { get; set; }
    public bool MailRead { get; set; }
    public bool UserReadAll { get; set; }
    public bool CalendarsRead { get; set; }
    public bool ApplicationReadAll { get; set; }
    public bool GroupMemberReadAll { get; set; }

    /// <summary>The Graph scopes of the permissions that are set.</summary>
    public List<string> ToScopes()
    {
        var scopes = new List<string>();
        if (FilesReadWriteAll) scopes.Add("Files.ReadWrite.All");
        if (FilesReadAll) scopes.Add("Files.Read.All");
        if (SitesSelected) scopes.Add("Sites.Selected");
        if (MailRead) scopes.Add("Mail.Read");
        if (UserReadAll) scopes.Add("User.Read.All");
        if (CalendarsRead) scopes.Add("Calendars.Read");
        if (ApplicationReadAll) scopes.Add("Application.Read.All");
        if (GroupMemberReadAll) scopes.Add("GroupMember.Read.All");
        return scopes;
    }
}
