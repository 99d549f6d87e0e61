/*
 * Declares the search view model: a settable search term, a page number for each paged category,
 * and Available and FilterEnabled flags for each category. It exposes result sets for files,
 * calls, drive, emails and knowledge collections, a contacts collection and a doclink result, with
 * one toggle command per category. Notifications it raises are typed by
 * SearchServiceNotificationCodeDM.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services.Models.Search;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface ISearchViewModel : IViewModelBase<SearchServiceNotificationCodeDM>
{
    string SearchTerm { get; set; }

    /// <summary>
    /// Each of the five paged categories keeps its own page number in a separate property.
    /// </summary>
    int FilesSelectedPage { get; set; }

    int CallsSelectedPage { get; set; }

    int DriveSelectedPage { get; set; }

    int EmailsSelectedPage { get; set; }

    int KnowledgeCollectionsSelectedPage { get; set; }

    /// <summary>
    /// Contacts and doclink use Enabled flags in place of Available flags, and neither has a
    /// selected page property.
    /// </summary>
    bool IsContactsEnabled { get; set; }

    bool IsContactFilterEnabled { get; set; }

    bool IsFilesAvailable { get; set; }

    bool IsFilesFilterEnabled { get; set; }

    bool IsCallsAvailable { get; set; }

    bool IsCallsFilterEnabled { get; set; }

    bool IsDriveAvailable { get; set; }

    bool IsDriveFilterEnabled { get; set; }

    bool IsDocLinkEnabled { get; set; }

    bool IsDocLinkFilterEnabled { get; set; }

    bool IsEmailsAvailable { get; set; }

    bool IsEmailsFilterEnabled { get; set; }

    bool IsKnowledgeCollectionsAvailable { get; set; }

    bool IsKnowledgeCollectionsFilterEnabled { get; set; }

    /// <summary>
    /// HasResults and HasFilters have no setters, so callers cannot set them through this
    /// interface.
    /// </summary>
    bool HasResults { get; }

    bool HasFilters { get; }

    bool IsIdaAvailable { get; }

    bool IsIdaEnabledInSearchBar { get; }

    bool IsSearchEnabledInSearchBar { get; }

    bool IsIdaPrimaryInSearchBar { get; }

    SearchResultsDM<ContentSearchResultDM> Files { get; }

    SearchResultsDM<ContentSearchResultDM> Calls { get; }

    SearchResultsDM<ContentSearchResultDM> Drive { get; }

    SearchResultsDM<EmailSearchResultDM> Emails { get; }

    SearchResultsDM<KnowledgeCollectionSearchResultDM> KnowledgeCollections { get; }

    /// <summary>
    /// Being an ObservableCollection, Contacts lets a bound view see items added or removed without
    /// a property change notification.
    /// </summary>
    ObservableCollection<ContactDM> Contacts { get; }

    DoclinkResultDM DocLink { get; }

    /// <summary>
    /// Seven parameterless toggle commands follow, one each for files, calls, drive, contacts,
    /// doclink, emails and knowledge collections.
    /// </summary>
    IRelayCommand ToggleFilesCommand { get; }

    IRelayCommand ToggleCallsCommand { get; }

    IRelayCommand ToggleDriveCommand { get; }

    IRelayCommand ToggleContactCommand { get; }

    IRelayCommand ToggleDocLinkCommand { get; }

    IRelayCommand ToggleEmailsCommand { get; }

    IRelayCommand ToggleKnowledgeCollectionsCommand { get; }
}
