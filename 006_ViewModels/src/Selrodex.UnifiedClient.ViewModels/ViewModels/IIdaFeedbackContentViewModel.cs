/*
 * Exposes read-only display data for one feedback entry, grouped as text, metadata, tags and
 * contacts. A synchronous command receives an IdaFeedbackSearchResultDM to initialize the view
 * model.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IIdaFeedbackContentViewModel : IViewModelBase
{
    string Title { get; }

    string TypeIcon { get; }

    string ContentLabel { get; }

    IEnumerable<string> Content { get; }

    IIdaFeedbackMetadataDM Metadata { get; }

    IEnumerable<string> Tags { get; }

    ContactDM AuthorContact { get; }

    IEnumerable<ContactDM> SharedWithContacts { get; }

    IRelayCommand<IdaFeedbackSearchResultDM> InitializeCommand { get; }
}
