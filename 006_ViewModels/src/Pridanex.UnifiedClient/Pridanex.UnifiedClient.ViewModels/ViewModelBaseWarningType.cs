namespace Selrodex.UnifiedClient.ViewModels
{
    /// <summary>
    /// The specific warning type must match one in the CODE (cs) list,
    /// RS_ViewModelBaseWarnings table, of user UI warning resources.
    /// </summary>
    public enum ViewModelBaseWarningType
    {
        CommandNotImplemented
    }
}
