/*
 * These are const, so each value is compiled into every assembly that reads it; changing one takes
 * effect there only after that assembly is rebuilt.
 */
namespace Selrodex.UnifiedClient.Resources
{
    /// <summary>Texts that are the same in every language: product, service and permission names.</summary>
    public static class Common
    {
        /// <summary>
        /// Entries run in alphabetical order of name, except that SitesSelected comes before
        /// SharePoint.
        /// </summary>
        public const string ApplicationReadAll = "Application.Read.All";
        public const string AzureAISearch = "Azure AI Search";
        public const string AzureStorageAccount = "Azure Storage Account";
        public const string CalendarsRead = "Calendars.Read";
        public const string FeedbackEmail = "feedback@selrodex.com";
        public const string FilesReadAll = "Files.Read.All";
        public const string FilesReadWriteAll = "Files.ReadWrite.All";
        public const string GroupMemberReadAll = "GroupMember.Read.All";
        public const string Ida = "Ida";
        public const string MailRead = "Mail.Read";
        /// <summary>
        /// A unit label, kept here because it is the same in every language.
        /// </summary>
        public const string MB = "MB";
        public const string OnsightNOW = "Onsight NOW";
        public const string PostmanCollection = "Postman Collection";
        public const string SitesSelected = "Sites.Selected";
        public const string SharePoint = "SharePoint";
        public const string UserReadAll = "User.Read.All";
    }
}
