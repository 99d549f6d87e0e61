/*
 * Exposes the configured contact groups as a bindable collection of GroupDM objects, and rebuilds
 * it whenever the configuration service reports a change to its Groups property. The constructor
 * subscribes HandleGroupsChanged to that notification, and Dispose unsubscribes it. Link lookup
 * and visibility updates pass straight to the service.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

using AutoMapper;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class ContactListsViewModel : ViewModelBase, IContactListsViewModel
{
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IMapper _mapper;

    /// <summary>
    /// Makes repeated Dispose calls return early, so the callback is removed at most once.
    /// </summary>
    private bool _disposed;

    [ObservableProperty]
    private ObservableCollection<GroupDM> _groups = new();

    public ContactListsViewModel(IAppConfigurationService appConfigurationService, IMapper mapper)
    {
        _appConfigurationService = appConfigurationService;
        _mapper = mapper;

        // Groups stays empty until the service raises this notification, because nothing here
        // loads it up front.
        _appConfigurationService.RegisterPropertyChangedCallback(nameof(IAppConfigurationService.Groups), HandleGroupsChanged);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }
        if (disposing)
        {
            _appConfigurationService.RemovePropertyChangedCallback(nameof(IAppConfigurationService.Groups), HandleGroupsChanged);
        }

        _disposed = true;
    }

    public string GetExternalGroupLink(string groupId)
    {
        return _appConfigurationService.GetExternalGroupLink(groupId);
    }

    public async Task UpdateGroupVisibilityAsync(string groupId, List<string> visibleGroupIds)
    {
        await _appConfigurationService.UpdateGroupVisibilityAsync(groupId, visibleGroupIds);
    }

    private void HandleGroupsChanged()
    {
        var groups = _appConfigurationService.Groups.ToList();
        var groupDMs = _mapper.Map<List<GroupDM>>(groups);
        // Assigns a new collection instead of editing the old one, so the generated Groups setter
        // raises a change notification and bindings switch to the new instance.
        Groups = new ObservableCollection<GroupDM>(groupDMs);
    }
}
