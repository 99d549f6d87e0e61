/*
 * Keeps a view model's current knowledge collection in step with the knowledge collection service
 * and the signed-in user. A collection is chosen either as an object through
 * SetCurrentKnowledgeCollection or by Id, in which case it is fetched from the service and mapped
 * with AutoMapper. The constructor subscribes to service callbacks and events that refresh the
 * collection, its SharePoint items and the active-call flag, and Dispose removes the same
 * subscriptions. Each new current collection recomputes the author, authorization and active-call
 * flags, then calls a virtual hook that subclasses override.
 */
using System;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Threading;
using System.Linq;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public partial class BaseKnowledgeCollectionViewModel : ViewModelBase<KnowledgeCollectionNotificationCodeDM>, IBaseKnowledgeCollectionViewModel
    {
        /// <summary>
        /// Set after the first Dispose, so that later calls do nothing.
        /// </summary>
        protected bool _disposed;

        /// <summary>
        /// Setting a non-empty Id that differs from the current collection's Id makes
        /// OnKnowledgeCollectionIdChanged load that collection.
        /// </summary>
        [ObservableProperty]
        protected string _knowledgeCollectionId = string.Empty;

        [ObservableProperty]
        protected bool _isAuthor;

        /// <summary>
        /// Its generated setter runs the partial OnCurrentKnowledgeCollectionChanged, which
        /// recomputes IsAuthor, IsAuthorized and IsActiveCallCollection.
        /// </summary>
        [ObservableProperty]
        protected KnowledgeCollectionDM _currentKnowledgeCollection;

        [ObservableProperty]
        private bool _isAuthorized;

        /// <summary>
        /// True when the current collection's Id equals the service's ActiveCallCollectionId; it is
        /// set both when the collection changes and when the service's active Id changes.
        /// </summary>
        [ObservableProperty]
        private bool _isActiveCallCollection;

        protected readonly IKnowledgeCollectionService _knowledgeCollectionService;
        protected readonly IAuthService _authService;
        protected readonly IMapper _mapper;

        /// <summary>
        /// The handlers attached here stay attached until Dispose runs; each has a matching removal
        /// in Dispose(bool).
        /// </summary>
        public BaseKnowledgeCollectionViewModel(IKnowledgeCollectionService knowledgeCollectionService, IAuthService authService, IMapper mapper)
        {
            this._knowledgeCollectionService = knowledgeCollectionService;
            this._authService = authService;
            this._mapper = mapper;

            this._knowledgeCollectionService.RegisterPropertyChangedCallback(nameof(IKnowledgeCollectionService.KnowledgeCollections), HandleKnowledgeCollectionsChanged);
            this._knowledgeCollectionService.RegisterPropertyChangedCallback(nameof(IKnowledgeCollectionService.ActiveCallCollectionId), HandleActiveCallCollectionIdChanged);
            this._knowledgeCollectionService.NotificationRaised += KnowledgeCollectionService_NotificationRaised;
            this._knowledgeCollectionService.KnowledgeItemThumbnailUpdated += HandleKnowledgeItemThumbnailUpdated;
            this._knowledgeCollectionService.KnowledgeItemFileInfoUpdated += HandleKnowledgeItemFileInfoUpdated;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the handlers added in the constructor, then lets subclasses detach their own
        /// through UnregisterEventListeners; a second call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            if (disposing)
            {
                this._knowledgeCollectionService.RemovePropertyChangedCallback(nameof(IKnowledgeCollectionService.KnowledgeCollections), HandleKnowledgeCollectionsChanged);
                this._knowledgeCollectionService.RemovePropertyChangedCallback(nameof(IKnowledgeCollectionService.ActiveCallCollectionId), HandleActiveCallCollectionIdChanged);
                this._knowledgeCollectionService.NotificationRaised -= KnowledgeCollectionService_NotificationRaised;
                this._knowledgeCollectionService.KnowledgeItemThumbnailUpdated -= HandleKnowledgeItemThumbnailUpdated;
                this._knowledgeCollectionService.KnowledgeItemFileInfoUpdated -= HandleKnowledgeItemFileInfoUpdated;

                this.UnregisterEventListeners();
            }

            this._disposed = true;
        }

        /// <summary>
        /// Assigning the object first means the Id assignment that follows finds matching Ids in
        /// OnKnowledgeCollectionIdChanged and skips the service fetch; passing null clears the Id
        /// to empty.
        /// </summary>
        [RelayCommand]
        public void SetCurrentKnowledgeCollection(KnowledgeCollectionDM knowledgeCollection)
        {
            this.CurrentKnowledgeCollection = knowledgeCollection;
            this.KnowledgeCollectionId = this.CurrentKnowledgeCollection == null ? string.Empty : this.CurrentKnowledgeCollection.Id;
        }

        /// <summary>
        /// Runs after KnowledgeCollectionId changes. An empty Id, or a change made while IsBusy is
        /// true, is ignored and the current collection is kept. Otherwise, if the Id differs from
        /// the loaded collection's Id, the collection is fetched and mapped; a null result keeps
        /// the old one. An exception only writes its source to the console, and the finally block
        /// resets IsBusy so that later changes are not blocked.
        /// </summary>
        [SuppressMessage("Code", "CA1031:Do not catch general exception types", Justification = "Base this static analysis message is violated in all inherited classes, reverting to legacy code functionality design.")]
        [SuppressMessage("Design", "MA0091:Sender parameter should be \"this\" for instance events, and \"null\" or omitted for static events", Justification = "This is acceptable. This use case is specialized by design.")]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "This is acceptable. This use case is specialized By design.")]
        [SuppressMessage("Usage", "CA2254:Template should be a static expression", Justification = "This is acceptable. This use case is specialized By design.")]
        async partial void OnKnowledgeCollectionIdChanged(string value)
        {
            if (this.IsBusy || string.IsNullOrEmpty(this.KnowledgeCollectionId)) return;

            try
            {
                if (this.CurrentKnowledgeCollection?.Id != this.KnowledgeCollectionId)
                {
                    this.IsBusy = true;
                    var knowledgeCollection = await this._knowledgeCollectionService.GetKnowledgeCollectionAsync(this.KnowledgeCollectionId);
                    if (knowledgeCollection != null)
                    {
                        this.CurrentKnowledgeCollection = this._mapper.Map<KnowledgeCollectionDM>(knowledgeCollection);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception source: {0}", e.Source);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Empty hook for subclasses; it runs after the flags have been recomputed for a new
        /// current collection.
        /// </summary>
        [SuppressMessage("Code", "CA1031:Do not catch general exception types", Justification = "Base this static analysis message is violated in all inherited classes, reverting to legacy code functionality design.")]
        protected virtual void OnCurrentKnowledgeCollectionChanged()
        {
        }

        /// <summary>
        /// Empty hook called from Dispose(bool) so that subclasses can remove their own
        /// subscriptions.
        /// </summary>
        protected virtual void UnregisterEventListeners()
        {
        }

        /// <summary>
        /// False when there is no current collection, when it is not Open, or when the user is not
        /// its author.
        /// </summary>
        protected bool IsOpenAndIsAuthor()
        {
            return this.CurrentKnowledgeCollection?.State == KnowledgeCollectionStateDM.Open && this.IsAuthor;
        }

        /// <summary>
        /// Maps the service's notification code to the view-model code and reacts to three codes;
        /// any other code is ignored.
        /// </summary>
        private void KnowledgeCollectionService_NotificationRaised(NotificationArgs<KnowledgeCollectionNotificationCode, object> args)
        {
            var notificationCode = this._mapper.Map<KnowledgeCollectionNotificationCodeDM>(args.Code);

            // Closing clears the current collection, and its setter then recomputes the flags.
            if (notificationCode == KnowledgeCollectionNotificationCodeDM.CollectionClosed)
            {
                this.CurrentKnowledgeCollection = null;
                return;
            }

            // Items were added to or removed from the same object, so only a PropertyChanged for
            // CurrentKnowledgeCollection is raised to make bindings re-read it; the flags are not
            // recomputed.
            if (notificationCode == KnowledgeCollectionNotificationCodeDM.AddedToCollection || notificationCode == KnowledgeCollectionNotificationCodeDM.DeleteFromCollection)
            {
                base.OnPropertyChanged(nameof(CurrentKnowledgeCollection));
                return;
            }

            // Calls the change handler directly, because the collection object itself is unchanged
            // and its setter would not run the handler.
            if (notificationCode == KnowledgeCollectionNotificationCodeDM.EndOfCallNotesUpdated)
            {
                this.OnCurrentKnowledgeCollectionChanged(this.CurrentKnowledgeCollection);
            }
        }

        /// <summary>
        /// When the service's list changes, replaces the current collection with a newly mapped
        /// copy of the entry that has the same Id; if there is no current collection, or its Id is
        /// no longer in the list, nothing changes.
        /// </summary>
        private void HandleKnowledgeCollectionsChanged()
        {
            var id = this.CurrentKnowledgeCollection?.Id;
            if (!string.IsNullOrEmpty(id))
            {
                var knowledgeCollection = this._knowledgeCollectionService.KnowledgeCollections.FirstOrDefault(c => c.Id == id);
                if (knowledgeCollection != null)
                {
                    this.CurrentKnowledgeCollection = this._mapper.Map<KnowledgeCollectionDM>(knowledgeCollection);
                }
            }
        }

        private void HandleActiveCallCollectionIdChanged()
        {
            this.IsActiveCallCollection = this.CurrentKnowledgeCollection?.Id == this._knowledgeCollectionService.ActiveCallCollectionId;
        }

        /// <summary>
        /// Updates the matching SharePoint item of the current collection in place with the new
        /// thumbnail and read and write rights; with no current collection or no matching Id,
        /// nothing changes.
        /// </summary>
        private void HandleKnowledgeItemThumbnailUpdated(object? sender, ISharePointKnowledgeItem? e)
        {
            var item = this.CurrentKnowledgeCollection?.SharePointItems.Find(i => i.Id == e.Id);
            if (item != null)
            {
                item.Thumbnail = this._mapper.Map<KnowledgeItemThumbnailDM>(e.Thumbnail);
                item.CanReadFile = e.CanReadFile;
                item.CanWriteFile = e.CanWriteFile;
            }
        }

        /// <summary>
        /// Uses the same lookup as the thumbnail handler, but copies the file size along with the
        /// read and write rights.
        /// </summary>
        private void HandleKnowledgeItemFileInfoUpdated(object? sender, ISharePointKnowledgeItem? e)
        {
            var item = this.CurrentKnowledgeCollection?.SharePointItems.Find(i => i.Id == e.Id);
            if (item != null)
            {
                item.FileSize = e.FileSize;
                item.CanReadFile = e.CanReadFile;
                item.CanWriteFile = e.CanWriteFile;
            }
        }

        /// <summary>
        /// IsAuthor needs the collection's AuthorId to equal the signed-in user's Id, while
        /// IsAuthorized also accepts a user Id listed in SharedWith. For example, AuthorId u1, user
        /// u2 and SharedWith [u2] give IsAuthor false and IsAuthorized true. The virtual hook runs
        /// last so that overrides see the new flags.
        /// </summary>
        partial void OnCurrentKnowledgeCollectionChanged(KnowledgeCollectionDM value)
        {
            this.IsAuthor = this.CurrentKnowledgeCollection?.AuthorId == this._authService.User?.UserId;
            this.IsAuthorized = this._authService.User?.UserId == this.CurrentKnowledgeCollection?.AuthorId || this.CurrentKnowledgeCollection?.SharedWith != null && CurrentKnowledgeCollection.SharedWith.Exists(user => user == _authService?.User?.UserId);
            this.IsActiveCallCollection = this.CurrentKnowledgeCollection?.Id == this._knowledgeCollectionService.ActiveCallCollectionId;

            this.OnCurrentKnowledgeCollectionChanged();
        }
    }
}
