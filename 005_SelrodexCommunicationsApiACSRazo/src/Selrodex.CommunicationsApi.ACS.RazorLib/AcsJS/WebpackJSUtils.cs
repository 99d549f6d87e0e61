/*
 * Holds the file name of the bundled JavaScript module as a single constant.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.AcsJS;

internal static class WebpackJSUtils
{
    public const string JSModuleFileName = "acs.modules.6c205e38c925827389dc.js";
}
