namespace Selrodex.UnifiedClient.Services.Models.Annotation
{
    /// <summary>
    /// The annotations associated with a specific user.
    /// </summary>
    public class AnnotationUser
    {
        public AnnotationUser()
        { }

        public AnnotationUser(string userId, string acsUserId = null)
        {
            UserId = userId;
            AcsUserId = acsUserId ?? string.Empty;
        }

        /// <summary>
        /// If auth is set, maps to the current authenticated user ID (ie.s "sub" claim of the Access Token) on the server
        /// </summary>
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// If anonymous access is in effect, this would be a GUID (ie. a session ID)
        /// </summary>
        public string AcsUserId { get; set; } = string.Empty;

        public List<AnnotationItem> Items { get; set; } = new List<AnnotationItem>();
    }
}
