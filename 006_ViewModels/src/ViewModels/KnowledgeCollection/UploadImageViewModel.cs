/*
 * Turns a batch of chosen images into one FileUploadMessage per image, each tagged with the
 * current KnowledgeCollectionId, and sends the messages through the messenger service. No upload
 * work happens here, so the returned task is already complete.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

public partial class UploadImageViewModel : ViewModelBase, IUploadImageViewModel
{
#nullable disable
    [ObservableProperty]
    private string _knowledgeCollectionId = string.Empty;
    private readonly IMessengerService _messengerService;
#nullable enable

    public UploadImageViewModel(IMessengerService messengerService)
    {
        _messengerService = messengerService;
    }

    public Task UploadImagesAsync(List<Services.Messages.UploadedFile> images)
    {
        images.ForEach(image => _messengerService.Send(new FileUploadMessage(image, KnowledgeCollectionId)));

        return Task.CompletedTask;
    }
}
