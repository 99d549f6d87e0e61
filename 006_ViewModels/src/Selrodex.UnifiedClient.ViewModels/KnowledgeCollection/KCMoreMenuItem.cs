/*
 * Record holding a collection Id, an image Id, a SharePoint-deletion bypass flag that defaults to
 * false, and a file name.
 */
namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public record KCMoreMenuItem( string CollectionId, string ImageId ,bool BypassDeletingFromSharePoint = false, string FileName= "");
}
