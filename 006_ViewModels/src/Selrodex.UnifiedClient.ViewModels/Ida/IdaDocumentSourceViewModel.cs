/*
 * Backs the editor for one IDA document source: it keeps an untouched copy and an editable copy of
 * the source, derives command availability from busy, indexing, modified, used and validation
 * state, and sends create, update, index and delete requests to the document source service.
 * Changes to the effective settings or the groups in the configuration service rerun the used
 * check. After indexing starts or a save succeeds, a background loop asks the service for the
 * source's status every 30 seconds until the status stops reporting in progress or the loop is
 * cancelled. Initialize must be called before the commands, and Dispose cancels polling and
 * unregisters the configuration callbacks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.IdentityModel.Tokens;
using Microsoft.VisualStudio.Threading;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace Selrodex.UnifiedClient.ViewModels.Ida
{
    /// <summary>
    /// The ViewModel for the IDA Document Source view.
    /// </summary>
    public partial class IdaDocumentSourceViewModel : ViewModelBase, IIdaDocumentSourceViewModel
    {
        /// <summary>
        /// Delay between status requests in the polling loop, in milliseconds, so 30 seconds.
        /// </summary>
        private const int INDEX_STATUS_PERIOD_MS = 30000;
        private readonly IIdaDocumentSourceService _idaDocumentSourceService;
        private readonly IAppConfigurationService _appConfigurationService;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="idaDocumentSourceService"></param>
        /// <param name="appConfigurationService"></param>
        public IdaDocumentSourceViewModel(IIdaDocumentSourceService idaDocumentSourceService, IAppConfigurationService appConfigurationService)
        {
            _idaDocumentSourceService = idaDocumentSourceService;
            _appConfigurationService = appConfigurationService;
            // The same OnCallback delegate is passed to RemovePropertyChangedCallback in Dispose,
            // so these registrations last until disposal.
            _appConfigurationService.RegisterPropertyChangedCallback(nameof(Services.IAppConfigurationService.EffectiveSettings), OnCallback);
            _appConfigurationService.RegisterPropertyChangedCallback(nameof(Services.IAppConfigurationService.Groups), OnCallback);
        }
        private bool _disposed;

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~IdaDocumentSourceViewModel()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // The finalizer is skipped after an explicit Dispose because the cleanup has already
            // run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Polling is cancelled before its token source is disposed, because
                // CancellationTokenSource.Cancel throws ObjectDisposedException once the source
                // has been disposed.
                CancelPolling();
                _pollingCts.Dispose();
                _appConfigurationService.RemovePropertyChangedCallback(nameof(Services.IAppConfigurationService.EffectiveSettings), OnCallback);
                _appConfigurationService.RemovePropertyChangedCallback(nameof(Services.IAppConfigurationService.Groups), OnCallback);
                // Once this is set, repeated Dispose calls do nothing.
                _disposed = true;
            }
        }

        /// <summary>
        /// Recomputes IsUsed by looking for the source's Id in the selected-sources JSON of the
        /// organization settings first and then of each group; a match at either level sets it
        /// true, which makes CanDelete false.
        /// </summary>
        private void OnCallback()
        {
            // A new source has no Id yet, so it cannot be selected anywhere and IsUsed keeps its
            // current value.
            if (IsNew)
            {
                return;
            }
            if (SelectedIdaDocumentSourcesDM.FromJson(_appConfigurationService.OrganizationSettings?.IdaSelectedDocumentSourcesJson?.EffectiveValue).Any(x => x.Id == Source.Id))
            {
                // The source that we are creating is being used at the Organization level.
                IsUsed = true;
                return;
            }
            // Check to see if its used by a group.
            IsUsed = _appConfigurationService.Groups.Any(group => SelectedIdaDocumentSourcesDM.FromJson(group.GroupSettings.IdaSelectedDocumentSourcesJson?.EffectiveValue).Any(x => x.Id == Source.Id));
        }

        /// <inheritdoc />
        public IIdaDocumentSourceViewModel Initialize(IBaseIdaDocumentSourceDM source)
        {
            // Two separate clones are kept: Source is edited by the view while _originalSource
            // stays as loaded, and IsModified compares the two.
            _originalSource = source.Clone();
            Source = source.Clone();
            OnCallback();
            IsBusy = false;
            // IsIndexing is also true when the source carries no index status, so such a source
            // starts polling too.
            if (IsIndexing)
            {
                RestartPolling();
            }
            return this;
        }

        #region Public Observable Properties
        /// <summary>
        /// The source to make represent.
        /// </summary>
        [ObservableProperty]
        private IBaseIdaDocumentSourceDM? _source;

        /// <summary>
        /// Baseline for IsModified; it is replaced only by Initialize and by a successful save.
        /// </summary>
        private IBaseIdaDocumentSourceDM? _originalSource;

        /// <summary>
        /// Flag that indicates whether the source is currently used and cannot be edited.
        /// </summary>
        [ObservableProperty]
        private bool _isUsed;

        #endregion Public Observable Properties

        #region Public Properties

        /// <summary>
        /// True iff the source is in the process of indexing.
        /// </summary>
        public bool IsIndexing => IndexStatus?.InProgress ?? true;

        /// <summary>
        /// True iff the source is new and needs to be created.
        /// </summary>
        public bool IsNew => Source?.Id?.IsNullOrEmpty() ?? true;

        /// <summary>
        /// True iff the source has been modified.
        /// </summary>
        public bool IsModified => !(Source?.Equals(_originalSource) ?? false);

        /// <summary>
        /// True iff the source can start indexing.
        /// </summary>
        public bool CanIndex => !IsBusy && !IsIndexing && !IsModified;

        /// <summary>
        /// True iff the source can be deleted.
        /// </summary>
        public bool CanDelete => !IsBusy && !IsUsed;

        /// <summary>
        /// True iff the changes can be saved.
        /// </summary>
        public bool CanSave => IsModified && IsValid && !IsBusy;

        /// <summary>
        /// The index status.
        /// </summary>
        public IdaDocumentSourceIndexStatusDM? IndexStatus => Source?.IndexStatus;

        #endregion Public Properties

        #region Commands

        /// <summary>
        /// Starts task to index the document source.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanIndex))]
        public async Task IndexAsync()
        {
            if (Source == null)
            {
                return;
            }
            // The current polling loop is stopped during the index request, and RestartPolling
            // then begins a new one against a cleared status; the request's result is discarded.
            CancelPolling();
            _ = await _idaDocumentSourceService.IndexSourceAsync(Source.ToDocumentSource());
            RestartPolling();
        }

        /// <summary>
        /// Saves the document source to the server.
        /// </summary>
        /// <returns></returns>
        [RelayCommand(CanExecute = nameof(CanSave))]
        [SuppressMessage("Roslynator", "RCS1046:Asynchronous method name should end with Async", Justification = "Conflicts with Pseudo-Commands")]
        public async Task SaveAsync()
        {
            if (Source == null)
            {
                return;
            }
            IsBusy = true;
            CancelPolling();
            // An empty or missing Id selects creation, otherwise update; for example a source
            // whose Id is empty goes to CreateSourceAsync, and the returned source becomes the new
            // baseline.
            var newSource = IsNew
                ? await _idaDocumentSourceService.CreateSourceAsync(Source.ToDocumentSource())
                : await _idaDocumentSourceService.UpdateSourceAsync(Source.ToDocumentSource());
            // When the service returns null, the edited Source is kept as it is, polling stays
            // stopped and only IsBusy is reset.
            if (newSource != null)
            {
                // The service result is wrapped in the matching DM type and becomes the new
                // baseline, and a clone of it replaces Source.
                _originalSource = ConvertToDM(newSource);
                // The expanded state is taken from the editable copy, so the save does not change
                // how the view shows the item.
                _originalSource.IsExpanded = Source.IsExpanded;
                Source = _originalSource.Clone();
                RestartPolling();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Deletes the document source.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanDelete))]
        [SuppressMessage("Roslynator", "RCS1046:Asynchronous method name should end with Async", Justification = "Conflicts with Pseudo-Commands")]
        public async Task DeleteAsync()
        {
            if (Source == null)
            {
                return;
            }
            // A source never created on the server exists only locally, so clearing the service's
            // local source is enough and no delete request is sent.
            if (IsNew)
            {
                _idaDocumentSourceService.SetLocalSource(null);
                return;
            }
            IsBusy = true;
            CancelPolling();
            // IsBusy is reset only on failure; after a successful delete it stays true, so
            // CanDelete, CanSave and CanIndex stay false.
            if (!await _idaDocumentSourceService.DeleteSourceAsync(Source.Id))
            {
                IsBusy = false;
            }
        }

        #endregion Commands

        /// <summary>
        /// Only the blob and SharePoint service types are mapped; any other IdaDocumentSource
        /// throws NotSupportedException, which propagates out of SaveAsync.
        /// </summary>
        private IBaseIdaDocumentSourceDM ConvertToDM(IdaDocumentSource source)
        {
            if (source is IdaBlobDocumentSource blobSource)
            {
                return new IdaBlobStorageDocumentSourceDM(blobSource);
            }
            else if (source is IdaSharePointDocumentSource sharePointSource)
            {
                return new IdaSharepointDocumentSourceDM(sharePointSource);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Replaced in RestartPolling for each new loop; the current instance is the one Dispose
        /// cancels and disposes.
        /// </summary>
        private CancellationTokenSource _pollingCts = new();

        private void CancelPolling()
        {
            _pollingCts.Cancel();
        }

        private void RestartPolling()
        {
            CancelPolling();
            if (Source == null)
            {
                return;
            }
            _pollingCts = new();
            Source.ClearIndexStatus();
            var ct = _pollingCts.Token;
            // The loop runs on the thread pool and is not awaited; it checks the captured token
            // rather than _pollingCts, so a later cancel or restart stops it.
            _ = Task.Run(async () => await PollStatusAsync(ct), ct);
        }

        private async Task PollStatusAsync(CancellationToken ct)
        {
            // A new source has no Id to query, so no polling happens.
            if (IsNew)
            {
                return;
            }
            // While cancel not requested and doc source is still indexing, repeat.
            while (!ct.IsCancellationRequested && IsIndexing)
            {

                if (Source != null)
                {
                    // A null result ends polling and cancels the token.
                    var newStatus = await _idaDocumentSourceService.GetSourceAsync(Source.Id);
                    if (newStatus == null)
                    {
                        CancelPolling();
                        return;
                    }
                    var dmStatus = IdaDocumentSourceIndexStatusDM.FromIdaDocumentSourceIndexStatus(newStatus.Status);
                    // The status is written and a change to IndexStatus raised only when the new
                    // status has a non-null Status that is not equal to the current IndexStatus; a
                    // null status from the conversion leaves the old one in place.
                    if (!(dmStatus?.Status?.Equals(IndexStatus) ?? true))
                    {
                        Source.IndexStatus = dmStatus;
                        OnPropertyChanged(nameof(IndexStatus));
                    }
                }

                // Cancelling the token ends this wait early by throwing TaskCanceledException,
                // which ends the background task.
                await Task.Delay(INDEX_STATUS_PERIOD_MS, ct);
            }
        }

        #region Validation

        /// <summary>
        /// Name is required; when the default AI search is not used, a key is required and the
        /// endpoint must pass UrlCheck.
        /// </summary>
        private bool IsCommonValid
        {
            get
            {
                if (Source == null)
                {
                    return false;
                }

                if (Source.Name.IsNullOrEmpty())
                {
                    return false;
                }

                if (!Source.UseDefaultAISearch && (Source.Key.IsNullOrEmpty() || UrlCheck(Source.Endpoint).Any()))
                {
                    return false;
                }

                return true;
            }
        }

        private bool IsSharePointValid
        {
            get
            {
                if (Source == null)
                {
                    return false;
                }

                // Only SharePoint DMs can pass here; a blob source fails and is judged by
                // IsBlobValid instead.
                if (Source is not IdaSharepointDocumentSourceDM sharepointSource)
                {
                    return false;
                }

                if (UrlCheck(sharepointSource.SharePointSite).Any())
                {
                    return false;
                }

                if (sharepointSource.QueryPath.IsNullOrEmpty())
                {
                    return false;
                }

                return true;
            }
        }

        private bool IsBlobValid
        {
            get
            {
                if (Source == null)
                {
                    return false;
                }

                if (Source is not IdaBlobStorageDocumentSourceDM blobSource)
                {
                    return false;
                }

                // Any error from ConnectionStringCheck, including a missing value, fails the blob
                // source.
                if (ConnectionStringCheck(blobSource.DocumentStorageAccountConnectionString).Any())
                {
                    return false;
                }

                if (blobSource.DocumentStorageAccountContainerName.IsNullOrEmpty())
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The common rules must hold together with the SharePoint or the blob rules; a source of
        /// neither DM type is never valid, so CanSave stays false for it.
        /// </summary>
        private bool IsValid => IsCommonValid && (IsSharePointValid || IsBlobValid);

        /// <summary>
        /// Validates that the value is not null or empty.
        /// Use this function to check required parameters.
        /// </summary>
        public static IEnumerable<string> RequireFieldCheck(string arg)
        {
            // Returns a list rather than a bool so callers can append further messages; an empty
            // result means the value is valid.
            var errors = new List<string>();
            if (string.IsNullOrEmpty(arg))
            {
                errors.Add(Strings.Required);
            }
            return errors;
        }

        /// <summary>
        /// Check Connection String Format
        /// </summary>
        public static IEnumerable<string> ConnectionStringCheck(string arg)
        {
            var errors = RequireFieldCheck(arg).ToList();
            try
            {
                // Values starting with SHA256: are accepted without parsing; anything else must
                // parse in DbConnectionStringBuilder, which throws on malformed key=value text.
                if (!arg.StartsWith("SHA256:"))
                {
                    var connectionString = new DbConnectionStringBuilder();
                    connectionString.ConnectionString = arg;
                }
            }
            catch (Exception)
            {
                // A null argument also lands here, because StartsWith throws on null, so null
                // yields both the Required and the InvalidConnectionString messages while an empty
                // string yields only Required.
                errors.Add(Strings.InvalidConnectionString);
            }
            return errors;
        }

        /// <summary>
        /// Validates that the URL is properly formatted.
        /// </summary>
        public static IEnumerable<string> UrlCheck(string arg)
        {
            var errors = RequireFieldCheck(arg).ToList();
            // Parsing is skipped for empty input, so only the Required message appears.
            if (!string.IsNullOrEmpty(arg))
            {
                try
                {
                    // The Uri constructor accepts only absolute URIs here, so a relative value
                    // such as docs/site is reported as InvalidUrl.
                    _ = new Uri(arg);
                }
                catch (Exception)
                {
                    errors.Add(Strings.InvalidUrl);
                }
            }
            return errors;
        }
        #endregion Validation
    }
}
