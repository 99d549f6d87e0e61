/*
 * Content curator contract: a selectable index, search text and ordering, and paging by page
 * number and size with a total count. It also exposes document type lists with a settable
 * exclusion set and an observable list of feedback search results. DocumentStateCommand takes one
 * IdaFeedbackSearchResultDM.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IIdaContentCuratorViewModel : IViewModelBase
{
    #region Properties

    ObservableCollection<KeyValuePair<string, string>> Indices { get; }

    string IndexId { get; set; }

    string DocumentSourceUrl { get; }

    string Search { get; set; }

    ObservableCollection<string> OrderBy { get; set; }

    /// <summary>
    /// PageSize and Page are settable ints with no range given here, and TotalCount is read-only.
    /// </summary>
    int PageSize { get; set; }

    int Page { get; set; }

    int TotalCount { get; }

    bool IsDocumentIndex { get; }

    string OnsightNowIndexKey { get; }

    IList<KeyValuePair<DocumentTypeDM, string>> DocumentTypes { get; }

    IReadOnlyCollection<DocumentTypeDM> ExcludedDocumentTypes { get; set; }

    ObservableCollection<IdaFeedbackSearchResultDM> Documents { get; }

    #endregion

    #region Commands

    IAsyncRelayCommand<IdaFeedbackSearchResultDM> DocumentStateCommand { get; }

    #endregion
}
