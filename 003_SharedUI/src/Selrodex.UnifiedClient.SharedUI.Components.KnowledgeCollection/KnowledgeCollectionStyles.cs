/*
 * Maps a collection card's selected state to its border class and style. It also maps a knowledge
 * item type to the icon, button text and title of the action that creates that item.
 */
using MudBlazor;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;

public static class KnowledgeCollectionStyles
{
    public const string CardBorderRadius = "8px";

    /// <summary>
    /// Works together with CollectionHighlightStyle: this one sets the primary border colour and
    /// that one the 2px width; both are empty when the card is not selected.
    /// </summary>
    public static string CollectionHighlightClass(bool isSelected) => isSelected ? "mud-border-primary" : string.Empty;

    public static string CollectionHighlightStyle(bool isSelected) => isSelected ? "border-width: 2px;" : string.Empty;

    public static string KnowledgeActionIcon(KnowledgeItemTypeDM type) => type switch
    {
        KnowledgeItemTypeDM.Image => Icons.Material.Filled.PhotoCamera,
        KnowledgeItemTypeDM.Video or KnowledgeItemTypeDM.VideoRecording => Icons.Material.Filled.Videocam,
        KnowledgeItemTypeDM.Call or KnowledgeItemTypeDM.CallRecording => Icons.Material.Filled.Call,
        KnowledgeItemTypeDM.Chat => Icons.Material.Filled.Chat,
        KnowledgeItemTypeDM.Meeting => Icons.Material.Filled.Event,
        KnowledgeItemTypeDM.File => Icons.Material.Filled.UploadFile,
        _ => Icons.Material.Filled.Add
    };

    /// <summary>
    /// Video and VideoRecording share a case, as do Call and CallRecording; File has no case here
    /// and falls to Start.
    /// </summary>
    public static string KnowledgeActionText(KnowledgeItemTypeDM type) => type switch
    {
        KnowledgeItemTypeDM.Image => Strings.TakePhoto,
        KnowledgeItemTypeDM.Video or KnowledgeItemTypeDM.VideoRecording => Strings.RecordVideoClip,
        KnowledgeItemTypeDM.Call or KnowledgeItemTypeDM.CallRecording => Strings.Call,
        KnowledgeItemTypeDM.Chat => Strings.Chat,
        KnowledgeItemTypeDM.Meeting => Strings.StartMeeting,
        _ => Strings.Start
    };

    /// <summary>
    /// Differs from KnowledgeActionText only for calls, meetings and the fallback, where it names a
    /// new item; File again falls to the fallback.
    /// </summary>
    public static string KnowledgeActionTitleText(KnowledgeItemTypeDM type) => type switch
    {
        KnowledgeItemTypeDM.Image => Strings.TakePhoto,
        KnowledgeItemTypeDM.Video or KnowledgeItemTypeDM.VideoRecording => Strings.RecordVideoClip,
        KnowledgeItemTypeDM.Call or KnowledgeItemTypeDM.CallRecording => Strings.NewCall,
        KnowledgeItemTypeDM.Chat => Strings.Chat,
        KnowledgeItemTypeDM.Meeting => Strings.NewMeeting,
        _ => Strings.NewCapture
    };
}
