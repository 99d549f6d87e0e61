namespace Selrodex.CommunicationsApi.ACS.RazorLib
{
    /// <summary>
    /// Caption
    /// </summary>
    public readonly record struct Caption(
        bool IsTextTranslation,
        string Language,
        CaptionSource Source,
        string Text)
    {
        /// <summary>
        /// Returns true if the caption's language is specified and not empty, and if the caption's text is specified and not empty.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Language) && !string.IsNullOrWhiteSpace(Text);
    }
}
