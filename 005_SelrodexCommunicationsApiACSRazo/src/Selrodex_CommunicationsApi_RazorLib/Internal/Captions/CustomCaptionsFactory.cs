/*
 * Implements the custom captions interface as permanently off: it reports inactive, disabled and
 * no language, and only logs an error when asked to enable or disable.
 */
using Microsoft.Extensions.Logging;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions;

/// <inheritdoc cref="ICustomClosedCaptions" />
internal class DisabledCustomClosedCaptions : ICustomClosedCaptions
{
    private readonly ILogger _logger;

    /// <inheritdoc />
    public bool IsActive => false;
    /// <inheritdoc />
    public bool IsEnabled => false;  
    /// <inheritdoc />
    public bool IsRecognizerActive => false;  
    /// <inheritdoc />
    public string LocalSpokenLanguage => string.Empty;
    /// <inheritdoc />
    public IReadOnlyDictionary<string, string> SupportedLocalSpokenLanguages => new Dictionary<string, string>();

    /// <inheritdoc />
    public event EventHandler? IsActiveChanged;
    /// <inheritdoc />
    public event EventHandler? IsRecognizerActiveChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="DisabledCustomClosedCaptions" /> class.
    /// </summary>
    public DisabledCustomClosedCaptions()
    {
        // The logger comes from the library's shared factory, like the enabled implementation's,
        // so these errors appear under this class's category.
        _logger = Logging.LoggerFactory.CreateLogger<DisabledCustomClosedCaptions>();
    }

    /// <inheritdoc />
    public Task DisableAsync()
    {
        _logger.LogError("Custom closed captions not configured.");
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<bool> EnableAsync(string localSpokenLanguage)
    {
        // Every call is refused, whatever language is passed.
        _logger.LogError("Custom closed captions not configured.");
        // Returning false reports that enabling failed, which is the same result
        // CustomClosedCaptions.EnableAsync gives for a rejected language.
        return Task.FromResult(false);
    }
}
