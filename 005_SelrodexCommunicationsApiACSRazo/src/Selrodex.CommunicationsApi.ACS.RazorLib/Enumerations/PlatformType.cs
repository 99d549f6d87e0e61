/*
 * Platforms the code distinguishes, with Unknown as a catch-all value.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum PlatformType
{
    Windows,
    iOS,
    Android,
    MacOS,
    Unknown
}
