/*
 * Holds the app's brand values as static state with built-in defaults; InitializeAsync replaces
 * them once from a configuration section and then tells subscribers. A semaphore makes the reading
 * run once even when called concurrently, and the event fires after the lock is released.
 * HideLoadingImageAsync uses the stored JS runtime to call a script module, so that method does
 * nothing before the first InitializeAsync.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.WhiteLabelling;

/// <summary>
/// The brand the app is shown as: names, images, colours and links, read from the "WhiteLabelling" section of the
/// configuration when the app starts.
/// </summary>
public static class WhiteLabelling
{
    private const string SectionName = "WhiteLabelling";
    private const string ScriptPath = "./_content/Selrodex.UnifiedClient.Services.JS/js/WhiteLabelling.js";

    private static readonly SemaphoreSlim initializeLock = new(1, 1);
    private static EventHandler? onInitialized;
    private static IJSRuntime? jsRuntime;

    public static bool IsInitialized { get; private set; }

    public static string AppName { get; private set; } = Common.OnsightNOW;

    public static string Brand { get; private set; } = string.Empty;

    public static string ApplicationId { get; private set; } = string.Empty;

    public static string AppIcon { get; private set; } = string.Empty;

    public static string Logo { get; private set; } = string.Empty;

    public static string LoadingImage { get; private set; } = string.Empty;

    public static string FeedbackEmail { get; private set; } = Common.FeedbackEmail;

    public static string AndroidAppName { get; private set; } = string.Empty;

    public static string AndroidDescription { get; private set; } = string.Empty;

    public static string AndroidDownloadLink { get; private set; } = string.Empty;

    public static MudColor AppBarTextColor { get; private set; } = new("#FFFFFF");

    public static MudTheme Theme { get; private set; } = new();

    /// <summary>Raised once the values are read; a handler added after that is called at once.</summary>
    public static event EventHandler? OnInitialized
    {
        // A handler added after initialization is called at once with a null sender, so
        // subscribing late still yields one call.
        add
        {
            onInitialized += value;
            if (IsInitialized)
            {
                value?.Invoke(null, EventArgs.Empty);
            }
        }
        remove => onInitialized -= value;
    }

    public static async Task InitializeAsync(IConfiguration configuration, IJSRuntime runtime)
    {
        await initializeLock.WaitAsync();
        try
        {
            // The runtime is stored on every call, even one that finds the values already read.
            jsRuntime = runtime;
            if (IsInitialized)
            {
                // This return leaves the method, so OnInitialized is raised only by the call that
                // read the values.
                return;
            }

            var section = configuration.GetSection(SectionName);
            AppName = Value(section, nameof(AppName), AppName);
            Brand = Value(section, nameof(Brand), Brand);
            ApplicationId = Value(section, nameof(ApplicationId), ApplicationId);
            AppIcon = Value(section, nameof(AppIcon), AppIcon);
            // Order matters here: Logo falls back to the icon just read, LoadingImage to the
            // resulting Logo, and AndroidAppName to the resulting AppName.
            Logo = Value(section, nameof(Logo), AppIcon);
            LoadingImage = Value(section, nameof(LoadingImage), Logo);
            FeedbackEmail = Value(section, nameof(FeedbackEmail), FeedbackEmail);
            AndroidAppName = Value(section, nameof(AndroidAppName), AppName);
            AndroidDescription = Value(section, nameof(AndroidDescription), AndroidDescription);
            AndroidDownloadLink = Value(section, nameof(AndroidDownloadLink), AndroidDownloadLink);
            // The default is the current colour's text, so a missing entry keeps white.
            AppBarTextColor = new MudColor(Value(section, nameof(AppBarTextColor), AppBarTextColor.Value));
            // Runs after the text colour is set, because CreateTheme copies AppBarTextColor into
            // both palettes.
            Theme = CreateTheme(section);

            Strings.AppName = AppName;
            IsInitialized = true;
        }
        finally
        {
            initializeLock.Release();
        }

        // Raised outside the lock, so a handler that calls InitializeAsync again gets the
        // semaphore and returns at once instead of waiting forever.
        onInitialized?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>Hides the image that the host page shows while the app loads.</summary>
    public static async Task HideLoadingImageAsync()
    {
        if (jsRuntime is null)
        {
            return;
        }

        // The script module is imported on each call and disposed when the call ends.
        await using var module = await jsRuntime.InvokeAsync<IJSObjectReference>("import", ScriptPath);
        await module.InvokeVoidAsync("hideLoadingImage");
    }

    private static MudTheme CreateTheme(IConfigurationSection section)
    {
        var theme = new MudTheme();
        var primary = section["PrimaryColor"];
        var secondary = section["SecondaryColor"];
        var appBar = section["AppBarColor"];

        // Each colour is applied to both the light and dark palettes, and only when set; otherwise
        // MudTheme's own defaults remain.
        if (!string.IsNullOrEmpty(primary))
        {
            theme.PaletteLight.Primary = primary;
            theme.PaletteDark.Primary = primary;
        }

        if (!string.IsNullOrEmpty(secondary))
        {
            theme.PaletteLight.Secondary = secondary;
            theme.PaletteDark.Secondary = secondary;
        }

        if (!string.IsNullOrEmpty(appBar))
        {
            theme.PaletteLight.AppbarBackground = appBar;
            theme.PaletteDark.AppbarBackground = appBar;
        }

        theme.PaletteLight.AppbarText = AppBarTextColor;
        theme.PaletteDark.AppbarText = AppBarTextColor;
        return theme;
    }

    private static string Value(IConfigurationSection section, string key, string defaultValue)
    {
        var value = section[key];
        // Missing, empty and whitespace-only entries all give the default.
        return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
    }
}
