/*
 * Kinds of video capture device, with Unknown as the default zero value.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum VideoDeviceType
{
    Unknown,
    UsbCamera,
    CaptureAdapter,
    Virtual
}
