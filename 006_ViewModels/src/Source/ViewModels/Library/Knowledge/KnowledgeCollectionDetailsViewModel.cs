/*
 * Keeps the detail view of the selected knowledge collection in step with the collection service.
 * It mirrors the service's report-in-progress flag, holds an editable summary and an upload
 * permission, and exposes commands to generate a report and save the summary. When the base class
 * signals a new current collection, the summary is reset from its description and upload
 * permission is asked of the service. The report flag is fed by a callback registered in the
 * constructor, which must be removed on disposal or unregistering, or the service keeps calling
 * into this instance.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;
using Selrodex.UnifiedClient.Utility.Extensions;

using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class KnowledgeCollectionDetailsViewModel : BaseKnowledgeCollectionViewModel, IKnowledgeCollectionDetailsViewModel
{
    public KnowledgeCollectionDetailsViewModel(
        IKnowledgeCollectionService knowledgeCollectionService,
        IAuthService authService,
        IMapper mapper,
        NavigationManager navigationManager) :
        base(knowledgeCollectionService, authService, mapper)
    {
        _navigationManager = navigationManager;

        // The constructor never reads the service flag itself, so ReportInProgress keeps its
        // default false until the service first raises a change.
        _knowledgeCollectionService.RegisterPropertyChangedCallback(nameof(IKnowledgeCollectionService.ReportInProgress), HandleReportInProgressChanged);
    }

    [ObservableProperty]
    private bool _reportInProgress;

    [ObservableProperty]
    private bool _canUpload;

    [ObservableProperty]
    private bool _uploadToSharepoint = true;

    [ObservableProperty]
    private string _summary = string.Empty;

    private readonly NavigationManager _navigationManager;

    protected override void Dispose(bool disposing)
    {
        // The base class's _disposed flag keeps the callback removal and base disposal from
        // running a second time.
        if (!_disposed)
        {
            if (disposing)
            {
                _knowledgeCollectionService.RemovePropertyChangedCallback(nameof(IKnowledgeCollectionService.ReportInProgress), HandleReportInProgressChanged);
            }

            base.Dispose(disposing);
        }
    }

    [RelayCommand(CanExecute = nameof(CanGenerateReport))]
    protected async Task GenerateReportAsync(string brand)
    {
        // Without a saved collection id there is nothing to report on, so the command returns
        // without calling the service.
        if (CurrentKnowledgeCollection == null || string.IsNullOrEmpty(CurrentKnowledgeCollection.Id))
        {
            return;
        }

        // The application's base URI is passed along with the collection id and the chosen brand.
        await _knowledgeCollectionService.GenerateCollectionReportAsync(_navigationManager.BaseUri, CurrentKnowledgeCollection?.Id ?? string.Empty, brand);
    }

    [RelayCommand(CanExecute = nameof(CanUpdateSummary))]
    protected async Task UpdateSummaryAsync()
    {
        // Make sure we get the latest version of this collection to prevent unwanted updates to other props
        Selrodex.UnifiedClient.Services.Models.KnowledgeCollection.KnowledgeCollection? knowledgeCollection = await _knowledgeCollectionService.GetKnowledgeCollectionAsync(CurrentKnowledgeCollection?.Id ?? string.Empty);

        if (knowledgeCollection != null)
        {
            // Only the description is replaced on the fresh copy; if the fetch returned null,
            // nothing is saved.
            knowledgeCollection.Description = Summary;

            await _knowledgeCollectionService.UpdateKnowledgeCollectionAsync(knowledgeCollection.Id, knowledgeCollection);
        }
    }

    protected override void UnregisterEventListeners()
    {
        _knowledgeCollectionService.RemovePropertyChangedCallback(nameof(IKnowledgeCollectionService.ReportInProgress), HandleReportInProgressChanged);
    }

    protected override async void OnCurrentKnowledgeCollectionChanged()
    {
        // The summary text is always reset from the new collection, discarding any unsaved edits
        // to the previous one.
        Summary = CurrentKnowledgeCollection?.Description ?? string.Empty;

        // A null collection or one with an empty id yields false without asking the service.
        bool canUpload = !string.IsNullOrEmpty(CurrentKnowledgeCollection?.Id);

        if (canUpload)
        {
            canUpload = await _knowledgeCollectionService.CanUploadToCollectionAsync(CurrentKnowledgeCollection!.Id);
        }

        // The result is built in a local and assigned once, so CanUpload turns true only after the
        // service has confirmed upload rights.
        CanUpload = canUpload;
    }

    private void HandleReportInProgressChanged()
    {
        ReportInProgress = _knowledgeCollectionService.ReportInProgress;
    }

    private bool CanGenerateReport()
    {
        // Report generation reuses the upload permission, so a collection the user cannot upload
        // to cannot be reported on either.
        return (!IsBusy) && CanUpload;
    }

    private bool CanUpdateSummary()
    {
        return (!IsBusy) && IsOpenAndIsAuthor();
    }
}
