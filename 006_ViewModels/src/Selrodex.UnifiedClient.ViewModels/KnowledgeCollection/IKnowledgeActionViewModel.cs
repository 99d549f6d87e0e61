/*
 * Knowledge-action contract: settable item type, context, nullable collection id and selected
 * contacts, a reset command taking KnowledgeActionResetParams, StartCollectingCommand, and a
 * CollectingStarted event. The event uses AsyncEventHandler from Microsoft.VisualStudio.Threading,
 * so its handlers return a Task.
 */
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.VisualStudio.Threading;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public interface IKnowledgeActionViewModel
    {
        KnowledgeItemTypeDM KnowledgeItemType { get; set; }
        KnowledgeActionContext CurrentContext { get; set; }
        string? KnowledgeCollectionId { get; set; }
        List<ContactDM> SelectedContacts { get; set; }
        IRelayCommand<KnowledgeActionResetParams> ResetCommand { get; }
        IAsyncRelayCommand StartCollectingCommand { get; }

        event AsyncEventHandler<KnowledgeActionEventArgs> CollectingStarted;
    }
}
