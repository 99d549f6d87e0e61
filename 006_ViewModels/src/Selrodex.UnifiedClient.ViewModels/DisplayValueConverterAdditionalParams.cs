namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Which extra source a remote setting's display value converter is called with.</summary>
public enum DisplayValueConverterAdditionalParams
{
    None,
    IdaSelectedDocumentSourcesJson
}
