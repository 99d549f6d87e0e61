/*
 * Keeps a cached list of document sources for the signed-in user's tenant in step with a remote
 * provider. It exposes that list, plus at most one unsaved local source, as a bindable property.
 * Messenger handlers registered in the constructor drive the lifecycle: a configuration message
 * runs InitializeAsync once the license check passes, and a logout message clears the cache.
 * Create, update and delete call the provider and then pass the resulting list to
 * ProcessEffectiveSourceChanges, which diffs it by Id and raises change notifications only when
 * something differs. Failures raise error notifications, and several paths reload the whole list
 * to resync.
 */
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Notification;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Selrodex.UnifiedClient.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public class IdaDocumentSourceService : ServiceBase<IdaDocumentSourceServiceNotificationCode>, IIdaDocumentSourceService
    {
        private readonly ILogger _logger;
        private readonly IIdaDocumentSourceProvider _idaDocumentSourceWebProvider;
        private readonly IAuthService _authService;
        private readonly IAppConfigurationService _appConfigurationService;
        /// <summary>
        /// True only when a tenant id is known and the user is a tenant administrator or curator;
        /// set in InitializeAsync and cleared on logout.
        /// </summary>
        private bool _hasSourcesAccess;
        private bool _disposedValue;

        private bool _hasIda;
        /// <summary>
        /// A source held locally that has not been created on the server yet; set by
        /// SetLocalSource, cleared by a successful CreateSourceAsync, and never placed in
        /// EffectiveSources.
        /// </summary>
        private IdaDocumentSource? _newSource;

        public List<IdaDocumentSource> Sources
        {
            // Builds a new list on every read: the cached sources followed by the local source, if
            // any. For example, 3 cached sources plus a local one give 4 items, and changing the
            // returned list leaves the cache untouched.
            get
            {
                var allSources = EffectiveSources;

                var belonging = _newSource != null ? new List<IdaDocumentSource>() { _newSource } : new List<IdaDocumentSource>();

                return [.. allSources, .. belonging];
            }
        }

        private string _tenantId = string.Empty;

        #region Constructors

        public IdaDocumentSourceService(IBaseServices baseServices, ILogger<IdaDocumentSourceService> logger, IAuthService authService, IAppConfigurationService appConfigurationService, IIdaDocumentSourceProvider idaDocumentSourceWebProvider) : base(baseServices)
        {
            _logger = logger;
            _authService = authService;
            _appConfigurationService = appConfigurationService;
            _idaDocumentSourceWebProvider = idaDocumentSourceWebProvider;
            // Registering here means any configuration or login message sent after construction
            // reaches this instance until Dispose unregisters it.
            RegisterEvents();
        }

        #endregion

        #region Public Methods

        public async Task InitializeAsync()
        {
            _hasIda = await _appConfigurationService.HasLicenseAsync("Ida", "Ida");
            _tenantId = _authService.User?.TenantId ?? string.Empty;
            // For example, a curator with tenant "t1" gets access, while an administrator with no
            // tenant id does not.
            _hasSourcesAccess = !string.IsNullOrEmpty(_tenantId) && (_authService.User?.IsTenantAdministrator == true || _authService.User?.IsCurator == true);
            // When either check fails, the cache keeps whatever it already held and no
            // notification is raised.
            if (_hasSourcesAccess && _hasIda)
            {
                await GetAllSourcesAsync();
                OnPropertyChanged(nameof(Sources));
            }
        }

        private void RegisterEvents()
        {
             MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessageAsync);
             MessengerService.Register<LoginMessage>(this, HandleLoginMessage);
        }

        /// <summary>
        /// The handler is async void to match the messenger callback signature, so the sender does
        /// not wait for initialization; InitializeAsync repeats the license check itself.
        /// </summary>
        private async void HandleAppConfigMessageAsync(object recipient, AppConfigurationMessage message)
        {
            if (!await _appConfigurationService.HasLicenseAsync("Ida", "Ida"))
            {
                _logger.LogInformation("HandleAppConfigMessageAsync: IDA Feature Flag is disabled. Skipping IdaDocumentSourceService initialization.");
                return;
            }

            await InitializeAsync();
        }

        private void HandleLoginMessage(object o, LoginMessage loginMessage)
        {
            if (loginMessage.Type == LoginMessageType.LoggedOut)
            {
                // Logout resets the cache, tenant and access flag, but leaves the license flag and
                // any local source as they are, and raises no property change here.
                EffectiveSources.Clear();
                _tenantId = string.Empty;
                _hasSourcesAccess = false;
            }
        }

        /// <summary>
        /// Returns true only when the provider confirms the deletion; the provider reports a
        /// not-found as false, so that case also raises the delete error and returns false.
        /// </summary>
        public async Task<bool> DeleteSourceAsync(string sourceId)
        {
            try
            {
                if (await _idaDocumentSourceWebProvider.DeleteSourceAsync(_tenantId, sourceId))
                {
                    // Passing the cache without the deleted Id makes ProcessEffectiveSourceChanges
                    // treat it as removed and notify.
                    ProcessEffectiveSourceChanges(EffectiveSources.Where(x => x.Id != sourceId).ToList());
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DeleteSourceAsync: Failed to delete source {Message}", ex.Message);
            }
            NotificationHelper.RaiseError(IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceDeleteError);
            return false;
        }

        /// <summary>
        /// The fetched source is returned to the caller but not merged into the cache.
        /// </summary>
        public async Task<IdaDocumentSource?> GetSourceAsync(string sourceId)
        {
            try
            {
                return await _idaDocumentSourceWebProvider.GetSourceAsync(_tenantId, sourceId);
            }
            catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                // A not-found means the server no longer has this source, so the full list is
                // reloaded to drop stale entries; this path raises no error of its own.
                await GetAllSourcesAsync();
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetSourceAsync: Failed to get source {Message}", ex.Message);
                NotificationHelper.RaiseError(IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceLoadError);
                return null;
            }
        }

        /// <summary>
        /// Returns null without any notification when unlicensed, or with an update error and a
        /// full reload on any failure.
        /// </summary>
        public async Task<IdaDocumentSource?> UpdateSourceAsync(IdaDocumentSource source)
        {
            if (!await _appConfigurationService.HasLicenseAsync("Ida", "Ida"))
            {
                return null;
            }
            try
            {
                var updatedSource = await _idaDocumentSourceWebProvider.UpdateSourceAsync(_tenantId, source);
                if (updatedSource == null)
                {
                    throw new InvalidOperationException("updatedSource can't be null");
                }
                // Swaps in the server's copy at the position with the same Id; if no cached source
                // has that Id, the list passed on is unchanged.
                ProcessEffectiveSourceChanges(EffectiveSources.Select(x => x.Id == updatedSource.Id ? updatedSource : x).ToList());
                return updatedSource;
            }
            catch (Exception e)
            {
                NotificationHelper.RaiseError(IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceUpdateError, e);
                await GetAllSourcesAsync();
                return null;
            }
        }

        public async Task<IdaDocumentSource?> CreateSourceAsync(IdaDocumentSource source)
        {
            if (!await _appConfigurationService.HasLicenseAsync("Ida", "Ida"))
            {
                return null;
            }
            try
            {
                var createdSource = await _idaDocumentSourceWebProvider.CreateSourceAsync(_tenantId, source);

                if (createdSource == null)
                {
                    throw new InvalidOperationException("createdSource can't be null");
                }
                // The local source is cleared only on success, so after a failure it still appears
                // in Sources.
                _newSource = null;
                var sources = EffectiveSources;
                var newSources = new List<IdaDocumentSource>(1 + sources.Count);
                newSources.AddRange(sources);
                newSources.Add(createdSource);
                // The created source is appended after the existing ones, so the diff sees one new
                // Id and raises notifications.
                ProcessEffectiveSourceChanges(newSources);
                return createdSource;
            }
            catch (Exception e)
            {
                NotificationHelper.RaiseError(IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceCreateError, e);
                await GetAllSourcesAsync();
                return null;
            }
        }

        /// <summary>
        /// Replaces any previous local source; only one can be held at a time.
        /// </summary>
        public void SetLocalSource(IdaDocumentSource source)
        {
            _newSource = source;
            OnPropertyChanged(nameof(Sources));
        }

        /// <summary>
        /// An empty source is rejected before the license check, with no notification; true means
        /// only that the server accepted the index request.
        /// </summary>
        public async Task<bool> IndexSourceAsync(IdaDocumentSource source)
        {
            if(source.IsEmpty())
            {
                return false;
            }

            if (!await _appConfigurationService.HasLicenseAsync("Ida", "Ida"))
            {
                return false;
            }

            try
            {
                await _idaDocumentSourceWebProvider.BeginIndexSourceAsync(_tenantId, source.Id);
                return true;
            }
            catch (Exception e)
            {
                NotificationHelper.RaiseError(IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceIndexError, e);
                return false;
            }
        }

        /// <summary>
        /// Needs no prior InitializeAsync and no license check.
        /// </summary>
        public async Task<string> GetDocumentUrlAsync(string baseUrl)
        {
            //If tenant Id is not set, try to get it from the user
            if(_tenantId.IsNullOrEmpty())
            {
                _tenantId = _authService.User?.TenantId ?? string.Empty;
            }
            return await _idaDocumentSourceWebProvider.GetDocumentUrlAsync(_tenantId, baseUrl);
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Messenger handlers are removed only on an explicit Dispose; the finalizer path skips
        /// that, and the flag turns repeated calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    MessengerService.Unregister<LoginMessage>(this);
                    MessengerService.Unregister<AppConfigurationMessage>(this);
                }
                _disposedValue = true;
            }
        }

        ~IdaDocumentSourceService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Any failure, including a null result, raises a load error and leaves the cache as it
        /// was. An empty result from the provider instead makes the diff remove every cached
        /// source.
        /// </summary>
        private async Task GetAllSourcesAsync()
        {
            try
            {
                var sources = await _idaDocumentSourceWebProvider.GetSourcesAsync(_tenantId);
                if (sources == null)
                {
                    throw new InvalidOperationException("sources must be not null");
                }
                ProcessEffectiveSourceChanges(sources);
            }
            catch
            {
                NotificationHelper.RaiseError(IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceLoadError);
            }
        }

        /// <summary>
        /// Reconciles the cache with an incoming list in place. Blank names on the incoming objects
        /// are overwritten with the untitled text. For example, cached Ids {A, B} and incoming {B,
        /// C}: C is appended, A is removed, then B is compared. If B differs it is replaced at its
        /// position, and both properties are notified. The cache keeps its own order, with new
        /// items at the end.
        /// </summary>
        private void ProcessEffectiveSourceChanges(IList<IdaDocumentSource> sources)
        {
            var shouldRaiseNotify = true;
            var newSources = sources.Select(x => { x.Name = x.Name.IsNullOrEmpty() ? Strings.UntitledSource : x.Name; return x; }).ToList();
            var curentIds = EffectiveSources.Select(x => x.Id).ToList();

            var newsourceIds = newSources.Select(x => x.Id).ToList();
            var deletedIds = curentIds.Where(x => !newsourceIds.Contains(x)).ToList();
            var createdIds = newsourceIds.Where(x => !curentIds.Contains(x)).ToList();
            if (!createdIds.IsNullOrEmpty())
            {
                EffectiveSources.AddRange(newSources.Where(x => createdIds.Contains(x.Id)));
            }

            if (!deletedIds.IsNullOrEmpty())
            {
                EffectiveSources.RemoveAll(x => deletedIds.Contains(x.Id));
            }

            var hasChanges = (createdIds.Count + deletedIds.Count) > 0;
            foreach (var newSource in newSources)
            {
                // After the add step every incoming Id is in the cache, so First finds a match.
                var oldSource = EffectiveSources.First(x => x.Id == newSource.Id);
                // Content is compared by serializing both objects to JSON, so any differing
                // serialized property counts as a change.
                if (System.Text.Json.JsonSerializer.Serialize(oldSource) != System.Text.Json.JsonSerializer.Serialize(newSource))
                {
                    EffectiveSources[EffectiveSources.IndexOf(oldSource)] = newSource;
                    hasChanges |= shouldRaiseNotify;
                }
            }
            if (hasChanges)
            {
                OnPropertyChanged(nameof(Sources));
                OnPropertyChanged(nameof(EffectiveSources));
            }
        }

        /// <summary>
        /// The cache of sources confirmed by the server; it is changed in place by the diff and
        /// cleared on logout.
        /// </summary>
        public List<IdaDocumentSource> EffectiveSources { get; private set; } = new List<IdaDocumentSource>();
        #endregion
    }
}
