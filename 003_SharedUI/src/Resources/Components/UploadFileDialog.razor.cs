/*
 * Gathers files the user picks or drops into an upload dialog, checks each one, and hands the
 * accepted list to the injected view model. OnParametersSet passes the collection id to the view
 * model, and OnChange fills _selectedFiles. Upload then sends that list and closes the dialog.
 * Image files are read into memory as data URLs, while other allowed files are kept as open read
 * streams.
 */
using AsyncAwaitBestPractices;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Microsoft.AspNetCore.Components.Authorization;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Dialogs;
public partial class UploadFileDialog : NowComponent, IDisposable
{
    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    [Parameter]
    public string KnowledgeCollectionId { get; set; } = string.Empty;

    private string _hoverClass = string.Empty;
    private List<UploadedFile> _selectedFiles = [];
    private bool _uploadError = false;

    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] private IUploadImageViewModel viewModel { get; set; } = null!;

    /// <summary>
    /// 16 × 1024 × 1024 = 16,777,216 bytes; this is both the size check and the read cap for
    /// images.
    /// </summary>
    private const int _maxPictureSize = 1024 * 1024 * 16;
    /// <summary>
    /// 2000 × 1024 × 1000 = 2,048,000,000 bytes, which still fits below int.MaxValue.
    /// </summary>
    private const int _maxFileSize = 2000 * 1024 * 1000;

    private bool _noFiles => !_selectedFiles.Any();

    private string _acceptFiles => string.Join(',', ContentTypes.AcceptableFileTypes);

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "dialogs", "uploadImage");
        SetBindingContext(viewModel);
        StartProcessingBreakpointChanges();
    }

    public void Dispose()
    {
        base.Dispose();
    }

    protected override void OnParametersSet()
    {
        // Runs on every parameter update, so the view model always uploads into the current
        // KnowledgeCollectionId.
        viewModel.KnowledgeCollectionId = KnowledgeCollectionId;
    }

    private void OnDragEnter(DragEventArgs e) => _hoverClass = "hover";

    private void OnDragLeave(DragEventArgs e) => _hoverClass = "";

    private async Task OnChange(InputFileChangeEventArgs e, bool canUploadFiles)
    {
        // Only the error flag is reset per selection; _selectedFiles keeps the entries from
        // earlier selections.
        _uploadError = false;
        
        // Eleven or more files reject the whole batch, so nothing from it is added.
        if (e.FileCount > 10)
        {
            _uploadError = true;
            return;
        }

        foreach (var file in e.GetMultipleFiles(10))
        {
            if (file.Size > 0)
            {
                // Images are checked before the allowed-type list, so they are accepted even when
                // canUploadFiles is false.
                if (file.ContentType.StartsWith("image"))
                {
                    if (file.Size > _maxPictureSize)
                    {
                        _uploadError = true;
                        continue;
                    }
                    var bytes = await GetFileBytes(file, _maxPictureSize);
                    // The bytes are embedded inline, giving for example "data:image/png;base64,…".
                    _selectedFiles.Add(new UploadedFile(file.Name, $"data:{file.ContentType};base64,{Convert.ToBase64String(bytes)}", file.ContentType));
                }
                else if (ContentTypes.IsValidFileType(file.ContentType) && canUploadFiles)
                {
                    // The stream is not read here; the view model reads it during Upload.
                    var stream = GetFileStream(file, _maxFileSize);
                    _selectedFiles.Add(new UploadedFile(file.Name, stream, file.ContentType));
                }
                else
                {
                    _uploadError = true;
                }
            }
            else
            {
                _uploadError = true;
            }
        }
    }

    private void Cancel() => MudDialog?.Cancel();

    private async Task Upload()
    {
        // The upload is awaited first, so the dialog closes only after UploadImagesAsync
        // completes.
        await viewModel.UploadImagesAsync(_selectedFiles);
        MudDialog?.Close();
    }

    private async Task<byte[]> GetFileBytes(IBrowserFile file, int maxSize)
    {
        using var stream = file.OpenReadStream(maxSize);
        using var ms = new MemoryStream();
        
        await stream.CopyToAsync(ms);

        return ms.ToArray();
    }

    private Stream GetFileStream(IBrowserFile file, int maxSize)
    {
        return file.OpenReadStream(maxSize);
    }
}
