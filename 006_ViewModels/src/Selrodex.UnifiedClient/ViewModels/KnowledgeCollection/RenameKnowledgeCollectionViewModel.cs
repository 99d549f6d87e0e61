/*
 * Lets the user rename the current knowledge collection. On each collection change the editable
 * name is reset. Rename is shown only for an open collection with no integration, and allowed only
 * when it is not the active call collection. The rename command fetches the collection again,
 * writes the edited name and sends an update, while cancel restores the current name.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public partial class RenameKnowledgeCollectionViewModel : BaseKnowledgeCollectionViewModel, IRenameKnowledgeCollectionViewModel
    {
        #region Fields
        [ObservableProperty]
        private bool canShowRename;

        [ObservableProperty]
        private bool canRename;

        [ObservableProperty]
        private string collectionName = string.Empty;
        #endregion Fields

        #region Constructors
        public RenameKnowledgeCollectionViewModel(IKnowledgeCollectionService knowledgeCollectionService, IAuthService authService, IMapper mapper) : base(knowledgeCollectionService, authService, mapper)
        {
        }
        #endregion

        #region Commands
        /// <summary>
        /// Renames the current knowledge collection
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanRenameCollection))]
        protected async Task RenameCollectionAsync()
        {
            // With no current collection an empty id is passed, and nothing is updated when the
            // service returns null.
            var kc = await _knowledgeCollectionService.GetKnowledgeCollectionAsync(CurrentKnowledgeCollection?.Id ?? string.Empty);
            if (kc != null)
            {
                kc.Name = CollectionName;
                await _knowledgeCollectionService.UpdateKnowledgeCollectionAsync(kc.Id, kc);
            }
        }

        /// <summary>
        /// Cancel the rename
        /// </summary>
        [RelayCommand]
        protected void CancelRenameCollection()
        {
            CollectionName = CurrentKnowledgeCollection?.Name ?? string.Empty;
        }

        //On collection changed
        protected override void OnCurrentKnowledgeCollectionChanged()
        {
            CollectionName = CurrentKnowledgeCollection?.Name ?? string.Empty;
            // For a null collection the state comparison is false, so rename stays hidden.
            CanShowRename = CurrentKnowledgeCollection?.Integration == null && CurrentKnowledgeCollection?.State == KnowledgeCollectionStateDM.Open;
            CanRename = !IsActiveCallCollection;
        }

        private bool CanRenameCollection()
        {
            // CanShowRename and CanRename are set only on a collection change, so they reflect the
            // state at the last change.
            return !IsBusy && CanShowRename && CanRename && IsOpenAndIsAuthor();
        }
        #endregion
    }
}
