/*
 * Mirrors the document source service's Sources as display wrappers for blob and SharePoint
 * sources. Each time the service reports a Sources change, the whole list is rebuilt. From the
 * second rebuild on, each wrapper's expanded state is carried over by Id. The add commands create
 * an untitled local source and hand it to the service's SetLocalSource.
 */
using System.ComponentModel;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class IdaDocumentSourceListViewModel : ViewModelBase, IIdaDocumentSourceListViewModel, IDisposable
    {
        protected readonly IIdaDocumentSourceService _idaDocumentSourceService;
        protected readonly ILogger _logger;
        bool _disposed = false;
        /// <summary>
        /// On the first rebuild, wrappers keep the IsExpanded value they are built with; later
        /// rebuilds restore the earlier state instead.
        /// </summary>
        private bool _firstLoad = true;

        [ObservableProperty]
        private IList<IBaseIdaDocumentSourceDM> _sources = new List<IBaseIdaDocumentSourceDM>();

        public IdaDocumentSourceListViewModel(IIdaDocumentSourceService idaDocumentSourceService, ILogger<BaseAppConfigurationViewModel> logger)
        {
            _idaDocumentSourceService = idaDocumentSourceService;
            _logger = logger;
            ((INotifyPropertyChanged)idaDocumentSourceService).RegisterPropertyChangedCallback(nameof(IIdaDocumentSourceService.Sources), HandleIdaDocumentSourceSettingsChanged);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) { return; }

            if (disposing)
            {
                ((INotifyPropertyChanged)_idaDocumentSourceService).RemovePropertyChangedCallback(nameof(IIdaDocumentSourceService.Sources), HandleIdaDocumentSourceSettingsChanged);
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A source whose Id is null or empty counts as new; the value is computed from the current
        /// Sources on each read.
        /// </summary>
        public bool ShowNewSource => Sources.Any(x => string.IsNullOrEmpty(x.Id));

        [RelayCommand]
        public void AddSharePointSource()
        {
            var localIdaDocumentSource = new IdaSharePointDocumentSource(Strings.UntitledSharePointSource);
            _idaDocumentSourceService.SetLocalSource(localIdaDocumentSource);
        }

        [RelayCommand]
        public void AddBlobSource()
        {
            var localIdaDocumentSource = new IdaBlobDocumentSource(Strings.UntitledBlobSource);
            _idaDocumentSourceService.SetLocalSource(localIdaDocumentSource);
        }

        private void HandleIdaDocumentSourceSettingsChanged()
        {
            // Snapshot taken before Sources is replaced; ToDictionary throws if two current
            // sources share an Id or any Id is null.
            var expandedDict = Sources.Select(x => new KeyValuePair<string, bool>(x.Id, x.IsExpanded)).ToDictionary(x => x.Key, x => x.Value);
            Sources = _idaDocumentSourceService.Sources.Select(x => {
                // Only blob and SharePoint sources are mapped; any other type throws, which stops
                // the rebuild and leaves the old Sources and _firstLoad as they were.
                IBaseIdaDocumentSourceDM idaDocumentSourceDM = x switch
                {
                    IdaBlobDocumentSource y => new IdaBlobStorageDocumentSourceDM(y),
                    IdaSharePointDocumentSource y => new IdaSharepointDocumentSourceDM(y),
                    _ => throw new ArgumentException("Invalid Ida document source"),
                };

                if (!_firstLoad)
                {
                    // A source with no Id, or an Id not seen before, opens expanded; a known Id
                    // keeps its old state, so old {a: false} with new a and b gives a collapsed
                    // and b expanded.
                    idaDocumentSourceDM.IsExpanded = (string.IsNullOrEmpty(idaDocumentSourceDM.Id) || !expandedDict.ContainsKey(idaDocumentSourceDM.Id) || expandedDict[idaDocumentSourceDM.Id]);
                }

                return idaDocumentSourceDM;
            }).ToList();

            // Cleared only after a rebuild completes, even when it yields an empty list.
            _firstLoad = false;
        }
    }
}
