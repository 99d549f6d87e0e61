/*
 * Code-behind for a camera picker. On init it registers tracking under "camera"/"select" and binds
 * to the injected view model, then forwards each camera chosen in the UI to the view model's
 * select command.
 */
using Selrodex.UnifiedClient.ViewModels;
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.Camera;

public partial class SelectCamera : NowComponent, IDisposable
{
    [Inject]
    private ISelectCameraViewModel selectCameraViewModel { get; set; }

    /// <summary>
    /// While no camera is selected, a placeholder entry with the localized prompt text and an empty
    /// second value stands in for the selection.
    /// </summary>
    JSCameraInfoDM _selectedCamera => selectCameraViewModel.SelectedCamera ?? new JSCameraInfoDM(Resources.Strings.SelectCamera, string.Empty);

    protected override void OnInitialized()
    {
        InitializeTracking("camera", new[] { "select" });
        SetBindingContext(selectCameraViewModel);
    }

    public void Dispose()
    {
        base.Dispose();
    }

    private void Camera_OnValueChanged(JSCameraInfoDM camera)
    {
        selectCameraViewModel.SelectCameraCommand.Execute(camera);
    }
}
