/*
 * Builds a clickable home-screen action tile by turning Width, Height and Disabled into inline CSS
 * strings and an image size for its markup. Disabled changes the colour, cursor, hover class and
 * image grayscale together, and blocks the click callback. On initialization it calls
 * InitializeTracking with "home" and "actionCard".
 */
using Microsoft.AspNetCore.Components;

namespace Selrodex.UnifiedClient.SharedUI.Components.HomeScreen;

public partial class ActionCard : NowComponent
{
    [Parameter, EditorRequired]
    public EventCallback OnClick { get; set; }

    [Parameter, EditorRequired]
    public string Id { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Icon { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to MaxWidth, so a card given no Width is 300px wide.
    /// </summary>
    [Parameter]
    public int Width { get; set; } = MaxWidth;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public int Height { get; set; }

    public const int SmallWidth = 165;
    public const int MaxWidth = 300;
    public const int MaxHeight = 200;

    private string Color
    {
        get
        {
            return Disabled ? "var(--mud-palette-text-disabled)" : "var(--mud-palette-primary)";
        }
    }

    private string Cursor
    {
        get
        {
            return Disabled ? "default" : "pointer";
        }
    }

    /// <summary>
    /// A Height of zero or less falls back to Width, giving a square: Width 165 and Height 0 yields
    /// 165px.
    /// </summary>
    private int StackHeight
    {
        get
        {
            return Height > 0 ? Height : Width;
        }
    }

    private string StackClass
    {
        get
        {
            return Disabled ? string.Empty : "action-card";
        }
    }

    private string StackStyle
    {
        get
        {
            // The max-width and max-height caps hold the card to at most 300 by 200 pixels even
            // when Width or Height is larger.
            return $"width: {Width}px; height: {StackHeight}px; max-width: {MaxWidth}px; max-height: {MaxHeight}px; " +
                $"border-radius: 8px; border: 1px solid {Color}; cursor: {Cursor};";
        }
    }

    private string TextStyle
    {
        get
        {
            return $"color: {Color}";
        }
    }

    private string ImageStyle
    {
        get
        {
            return Disabled ? "filter: grayscale(100%);" : string.Empty;
        }
    }

    private int ImageSize
    {
        get
        {
            // Integer arithmetic on the clamped width: Width 165 gives 12375 / 100 = 123, while
            // Width 400 clamps to 300 and gives 225.
            return (Math.Min(Width, MaxWidth) * 75) / 100;
        }
    }

    protected override void OnInitialized()
    {
        InitializeTracking("home", ["actionCard"]);
    }

    private async Task OnActionCardClicked()
    {
        // Checked here as well as in the styling, so a disabled card never raises OnClick.
        if (!Disabled)
        {
            await OnClick.InvokeAsync();
        }
    }
}
