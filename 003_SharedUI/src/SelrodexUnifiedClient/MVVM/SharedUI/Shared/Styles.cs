/*
 * Shared styling values for the UI. It holds CSS color strings that mostly point to MudBlazor
 * palette variables, inline-style fragments, and pixel dimensions. Two helpers map a
 * CircularButtonType and an active flag to a button look. StyleCircularButton builds a CSS
 * color/background string from the constants. ColorCircularButton gives the matching MudBlazor
 * Color enum value for components that take a Color parameter.
 */
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Shared;
public static class Styles
{
    /*MUD COLORS*/
    public const string ColorBlack = "var(--mud-palette-black)";
    public const string ColorDark = "var(--mud-palette-dark)";
    public const string ColorDarkDarken = "var(--mud-palette-dark-darken)";
    public const string ColorDarkLighten = "var(--mud-palette-dark-lighten)";
    public const string ColorError = "var(--mud-palette-error)";
    public const string ColorErrorDarken = "var(--mud-palette-error-darken)";
    public const string ColorGrayLighter = "var(--mud-palette-gray-lighter)";
    public const string ColorDefaultText = "var(--mud-palette-text-default)";
    public const string ColorDisabledText = "var(--mud-palette-text-disabled)";
    /// <summary>
    /// Black at 60% opacity, used as the inactive background of overlay buttons.
    /// </summary>
    public const string ColorOverlayButtonBackground = "rgba(0, 0, 0, 0.60)";
    public const string ColorPrimary = "var(--mud-palette-primary)";
    public const string ColorPrimaryHover = "var(--mud-palette-primary-hover)";
    public const string ColorPrimaryLighten = "var(--mud-palette-primary-lighten)";
    public const string ColorSuccess = "var(--mud-palette-success)";
    public const string ColorSuccessDarken = "var(--mud-palette-success-darken)";
    public const string ColorWhite = "var(--mud-palette-white)";
    /// <summary>
    /// An eight-digit hex value whose last pair is the alpha, so it is fully transparent.
    /// </summary>
    public const string ColorTransparent = "#00000000";
    public const string ColorParticipantsBackground = "#F5F5F5";
    /// <summary>
    /// The text color and the background are chosen separately. For example, ToolbarRecord when
    /// active gives a white color on the error background. Toolbar when inactive gives the dark
    /// color on gray-lighter. Any type not listed falls back to white text and primary or
    /// gray-lighter background.
    /// </summary>
    public static string StyleCircularButton(CircularButtonType type, bool active)
    {
        var color = type switch
        {
            CircularButtonType.ToolbarRecord or CircularButtonType.OverlayRecord => active ? ColorWhite : ColorError,
            CircularButtonType.Toolbar => active ? ColorWhite : ColorDark,
            _ => ColorWhite
        };

        var background = type switch
        {
            CircularButtonType.Overlay => active ? ColorPrimary : ColorOverlayButtonBackground,
            CircularButtonType.OverlayRecord => active ? ColorError : ColorOverlayButtonBackground,
            CircularButtonType.ToolbarRecord => active ? ColorError : ColorGrayLighter,
            CircularButtonType.ToolbarRed => active ? ColorErrorDarken : ColorError,
            CircularButtonType.ToolbarGreen => active ? ColorSuccessDarken : ColorSuccess,
            _ => active ? ColorPrimary : ColorGrayLighter,
        };

        return $"color: {color}; background: {background};";
    }

    /// <summary>
    /// ToolbarRed and ToolbarGreen return the same color whether active or not, so for those two
    /// types the active state shows only in StyleCircularButton's background.
    /// </summary>
    public static Color ColorCircularButton(CircularButtonType type, bool active)
    {
        return type switch
        {
            CircularButtonType.Overlay => active ? Color.Primary : Color.Dark,
            CircularButtonType.OverlayRecord => active ? Color.Error : Color.Dark,
            CircularButtonType.ToolbarRecord => active ? Color.Error : Color.Surface,
            CircularButtonType.ToolbarRed => active ? Color.Error : Color.Error,
            CircularButtonType.ToolbarGreen => active ? Color.Success : Color.Success,
            _ => active ? Color.Primary : Color.Surface,
        };
    }

    /*TEXT*/
    public const string Bold = "font-weight: bold;";

    /*COMPONENT VISIBILITY*/
    public const string DisplayNone = "display: none;";
    /// <summary>
    /// !important lets this override display values set by other rules or inline component styles.
    /// </summary>
    public const string DisplayNoneImportant = "display: none !important;";

    /*COMPONENT HEIGHTS*/
    public const int AppBarHeight = 64;
    public const int ToolarHeight = 64;
    public const int MarginBottom = 32;
    public const int NavBarWidth = 56;
    public const int NavDrawerWidth = 240;
    public const int PaginationHeight = 34;

    /// <summary>
    /// Card width never goes below 295 and at most four cards sit in a row with 16 between them. A
    /// full row therefore needs 4 × 295 + 3 × 16 = 1228.
    /// </summary>
    public const int MinHomeScreenCardWidth = 295;
    public const int MaxHomeScreenCards = 4;
    public const int HomeScreenCardSpacing = 16;

    public const int AvatarWidth = 40;
    public const int IconButtonMediumWidth = 48;

    /*COMBO STYLINGS*/
    public const string FilledInfo = "background-color:var(--mud-palette-info-darken);";
    public const string FilledWarning = "background-color:var(--mud-palette-warning-darken)";
    public const string FilledError = "background-color:var(--mud-palette-error-darken)";
    public const string FilledSuccess = "background-color:var(--mud-palette-success-darken)";

    /// <summary>
    /// Outlined variants keep the background transparent and draw both the border and the text in
    /// the darkened palette color.
    /// </summary>
    public const string OutlinedInfo = "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);";
    public const string OutlinedWarning = "background-color:transparent;border-color:var(--mud-palette-warning-darken);color:var(--mud-palette-warning-darken);";
    public const string OutlinedError = "background-color:transparent;border-color:var(--mud-palette-error-darken);color:var(--mud-palette-error-darken);";
    public const string OutlinedSuccess = "background-color:transparent;border-color:var(--mud-palette-success-darken);color:var(--mud-palette-success-darken);";

    /// <summary>
    /// These strings are built from the literals 56 and 240, not from NavBarWidth and
    /// NavDrawerWidth, so a change to those constants must be repeated here.
    /// </summary>
    public static readonly string NavBarWidthStr = $"{56}px";
    public static readonly string NavDrawerWidthStr = $"{240}px";
}
