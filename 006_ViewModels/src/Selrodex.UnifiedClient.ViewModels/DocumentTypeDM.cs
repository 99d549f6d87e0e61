namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Data model of DocumentType: the kind of document an Ida search result comes from.</summary>
public enum DocumentTypeDM
{
    Unknown = -1,
    Collection,
    Chatlet,
    Call,
    Meeting,
    Image
}
