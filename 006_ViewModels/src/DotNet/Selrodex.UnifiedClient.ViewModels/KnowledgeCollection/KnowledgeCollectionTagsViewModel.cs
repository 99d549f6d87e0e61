/*
 * Adds or removes a tag on the currently open knowledge collection. It reads a fresh copy of the
 * collection from the service, changes its Tags list and writes the whole record back with an
 * update call. Both commands share the same enablement check. They do nothing when no collection
 * is open or when the service returns nothing for its Id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public partial class KnowledgeCollectionTagsViewModel : BaseKnowledgeCollectionViewModel, IKnowledgeCollectionTagsViewModel
    {
        public KnowledgeCollectionTagsViewModel(IKnowledgeCollectionService knowledgeCollectionService, IAuthService authService, IMapper mapper) : base(knowledgeCollectionService, authService, mapper)
        {
        }

        #region RelayCommands

        /// <summary>
        /// The toolkit generates AddTagCommand from this method. The change is made on the
        /// service's copy of the collection, not on CurrentKnowledgeCollection itself.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanUpdateTags))]
        protected async Task AddTagAsync(string tag)
        {
            if(CurrentKnowledgeCollection != null)
            {
                var kcDataClone = await _knowledgeCollectionService.GetKnowledgeCollectionAsync(CurrentKnowledgeCollection.Id);
                if (kcDataClone != null)
                {
                    kcDataClone.Tags.Add(tag);
                    await _knowledgeCollectionService.UpdateKnowledgeCollectionAsync(kcDataClone.Id, kcDataClone);
                }
            }
        }

        [RelayCommand(CanExecute = nameof(CanUpdateTags))]
        protected async Task RemoveTagAsync(string tag)
        {
            if (CurrentKnowledgeCollection != null)
            {
                var kcDataClone = await _knowledgeCollectionService.GetKnowledgeCollectionAsync(CurrentKnowledgeCollection.Id);
                if (kcDataClone != null)
                {
                    kcDataClone.Tags.Remove(tag);
                    await _knowledgeCollectionService.UpdateKnowledgeCollectionAsync(kcDataClone.Id, kcDataClone);
                }
            }
        }

        #endregion RelayCommands

        #region Command helpers

        /// <summary>
        /// Both tag commands are disabled while the view model is busy or when IsOpenAndIsAuthor
        /// returns false.
        /// </summary>
        private bool CanUpdateTags()
        {
            return !IsBusy && IsOpenAndIsAuthor();
        }

        #endregion
    }
}
