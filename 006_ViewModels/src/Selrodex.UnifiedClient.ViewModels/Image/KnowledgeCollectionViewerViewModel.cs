/*
 * Loads one knowledge collection for a viewer: the generated InitializeCommand takes a collection
 * id, reads that collection from the knowledge collection service's cache, and maps it with
 * AutoMapper into the observable KnowledgeCollectionDM that the view binds to.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using System.Diagnostics.CodeAnalysis;

namespace Selrodex.UnifiedClient.ViewModels.Image
{
    /// <summary>
    /// KnowledgeCollectionViewer view model.
    /// </summary>
    public partial class KnowledgeCollectionViewerViewModel : ViewModelBase, IKnowledgeCollectionViewerViewModel
    {
        private readonly IKnowledgeCollectionService _knowledgeCollectionService;
        private readonly IMapper _mapper;
        private bool _disposed;
        /// <summary>
        /// KnowledgeCollectionViewerViewModel constructor.
        /// </summary>
        public KnowledgeCollectionViewerViewModel(IKnowledgeCollectionService knowledgeCollectionService, IMapper mapper)
        {
            _knowledgeCollectionService = knowledgeCollectionService;
            _mapper = mapper;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose releases nothing; it only marks the instance as disposed.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        /// <summary>
        /// Knowledge collection.
        /// </summary>
        [ObservableProperty]
        private KnowledgeCollectionDM? knowledgeCollectionDM;

        /// <summary>
        /// Initialize.
        /// </summary>
        [RelayCommand]
        private void Initialize(string collectionId)
        {
            // A null or empty id leaves the current collection in place and IsBusy untouched.
            if (string.IsNullOrEmpty(collectionId))
            {
                return;
            }
            IsBusy = true;
            var knowledgeCollection = _knowledgeCollectionService.GetCachedKnowledgeCollection(collectionId);
            // On a cache miss the previous KnowledgeCollectionDM stays, since it is only assigned
            // when a collection is found.
            if (knowledgeCollection != null)
            {
                KnowledgeCollectionDM = _mapper.Map<KnowledgeCollectionDM>(knowledgeCollection);
            }
            IsBusy = false;
        }
    }
}
