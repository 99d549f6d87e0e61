/*
 * Central table of image references for the shared UI: file path constants under one images
 * folder, and inline SVG markup constants that can be embedded directly instead of loaded by URL.
 * Every member is const, so the strings are compile-time values copied into each assembly that
 * uses them, and changing one means rebuilding those assemblies. The path constants are built by
 * constant interpolation on ImagesPath, so moving the folder means editing only ImagesPath. Two
 * names appear in both forms: IdaBlueIconPath and IdaGrayIconPath name files, while IdaBlueIcon
 * and IdaGrayIcon hold markup.
 */
namespace Selrodex.UnifiedClient.ViewModels;

public static class OnsightNowIcons
{
    /// <summary>
    /// The _content/&lt;assembly name&gt;/ prefix is the URL form ASP.NET Core uses for a Razor
    /// class library's static web assets; it has no leading slash, so it resolves against the
    /// page's base URL.
    /// </summary>
    public const string ImagesPath = "_content/Selrodex.UnifiedClient.SharedUI/images";

    /// <summary>
    /// Each value is ImagesPath plus a file name, so Chat becomes
    /// _content/Selrodex.UnifiedClient.SharedUI/images/Chat.svg; constant interpolation is allowed
    /// here because every part is itself a const string.
    /// </summary>
    public const string AboutPlaceholder = $"{ImagesPath}/AboutPlaceholder.svg";
    public const string AnalyticsPlaceholder = $"{ImagesPath}/AnalyticsPlaceholder.svg";
    public const string Calling = $"{ImagesPath}/Calling.svg";
    public const string Camera = $"{ImagesPath}/Camera.svg";
    public const string Chat = $"{ImagesPath}/Chat.svg";
    public const string Excel = $"{ImagesPath}/Excel.svg";
    public const string IdaBlueAvatarPath = $"{ImagesPath}/IdaBlueAvatar.svg";
    public const string IdaBlueIconPath = $"{ImagesPath}/IdaBlueIcon.svg";
    public const string IdaGrayIconPath = $"{ImagesPath}/IdaGrayIcon.svg";
    public const string IdaWhiteIconPath = $"{ImagesPath}/IdaWhiteIcon.svg";
    public const string Meeting = $"{ImagesPath}/Meeting.svg";
    /// <summary>
    /// MicrosoftTeams and OnsightFlow point to PNG raster files; all the other paths in this class
    /// end in .svg.
    /// </summary>
    public const string MicrosoftTeams = $"{ImagesPath}/MicrosoftTeams.png";
    public const string OnsightFlow = $"{ImagesPath}/OnsightFlow.png";
    public const string Pdf = $"{ImagesPath}/Pdf.svg";
    public const string Powerpoint = $"{ImagesPath}/Powerpoint.svg";
    public const string TextDocument = $"{ImagesPath}/TextDocument.svg";
    public const string Word = $"{ImagesPath}/Word.svg";
    public const string WorkflowsPlaceholder = $"{ImagesPath}/WorkflowsPlaceholder.svg";

    /// <summary>
    /// Raw string literal: the closing quotes' indentation is stripped from every line, so the
    /// markup starts at column zero, and any line indented less than the closing quotes fails to
    /// compile. The lines holding the delimiters are not part of the value. The gradient id must
    /// differ from those of the other icons, because url(#id) references resolve across the whole
    /// HTML document, so two different inlined icons with one id would share a gradient. Fill is a
    /// fixed blue, and the gradient fades from transparent to that blue.
    /// </summary>
    public const string IdaBlueIcon = """
        <svg width="24" height="24" viewBox="0 0 24 24" fill="none" xmlns="http://www.w3.org/2000/svg">
        <path d="M9.70088 14.8973L5.49023 19.9994V14.3653C5.49023 13.8469 5.90456 13.4268 6.41576 13.4268H8.77579C9.287 13.4268 9.70132 13.8469 9.70132 14.3653V14.8973H9.70088Z" fill="#2369F5"/>
        <path d="M13.9122 10.3346C13.9122 11.1886 13.2359 11.8811 12.4018 11.8811C11.8841 11.8811 10.8512 11.8756 10.8512 11.8756L10.8496 8.7948C10.8496 8.7948 11.5677 8.78809 12.4018 8.78809C13.2359 8.78809 13.9122 9.48055 13.9122 10.3346Z" fill="#2369F5"/>
        <path d="M15.0605 10.3346C15.0605 9.48055 15.8214 8.78809 16.7597 8.78809C17.3421 8.78809 18.5041 8.79354 18.5041 8.79354L18.506 11.8744C18.506 11.8744 17.6981 11.8811 16.7597 11.8811C15.8214 11.8811 15.0605 11.1886 15.0605 10.3346Z" fill="#2369F5"/>
        <path d="M8.09785 8.78809H7.4765C6.59094 8.78809 5.87305 9.48048 5.87305 10.3346C5.87305 11.1887 6.59094 11.8811 7.4765 11.8811H8.09785C8.98342 11.8811 9.70131 11.1887 9.70131 10.3346C9.70131 9.48048 8.98342 8.78809 8.09785 8.78809Z" fill="#2369F5"/>
        <path d="M16.8293 3H7.17021C3.21003 3 0 6.24235 0 10.2414C0 13.669 2.35781 16.5399 5.52472 17.2909V14.6888C3.74152 14.0139 2.46912 12.2747 2.46912 10.241C2.46912 7.62291 4.57834 5.49275 7.17065 5.49275H16.8298C19.4221 5.49275 21.5313 7.62291 21.5313 10.241C21.5313 12.859 19.4221 14.9892 16.8298 14.9892H16.6859V17.4828H16.8298C20.79 17.4828 24 14.2405 24 10.2414C24 6.24191 20.7895 3 16.8298 3H16.8293Z" fill="#2369F5"/>
        <path d="M9.67284 14.9893V14.9924L7.60938 17.4824H16.6847L16.928 14.9893H9.67284Z" fill="url(#paint0_linear_881_82890)"/>
        <defs>
        <linearGradient id="paint0_linear_881_82890" x1="10.3535" y1="14.3019" x2="15.1406" y2="19.0419" gradientUnits="userSpaceOnUse">
        <stop stop-color="#2369F5" stop-opacity="0"/>
        <stop offset="0.06" stop-color="#2369F5" stop-opacity="0.16"/>
        <stop offset="0.17" stop-color="#2369F5" stop-opacity="0.41"/>
        <stop offset="0.28" stop-color="#2369F5" stop-opacity="0.62"/>
        <stop offset="0.38" stop-color="#2369F5" stop-opacity="0.79"/>
        <stop offset="0.46" stop-color="#2369F5" stop-opacity="0.9"/>
        <stop offset="0.54" stop-color="#2369F5" stop-opacity="0.97"/>
        <stop offset="0.6" stop-color="#2369F5"/>
        </linearGradient>
        </defs>
        </svg>
        """;

    /// <summary>
    /// Drawn like IdaBlueIcon but filled black at 0.6 opacity and clipped to a 24 by 24 rectangle.
    /// Its gradient stops set no stop-color, so they default to black. Its ids differ from
    /// IdaBlueIcon's, so both icons can be inlined on one page.
    /// </summary>
    public const string IdaGrayIcon = """
        <svg width="24" height="24" viewBox="0 0 24 24" fill="none" xmlns="http://www.w3.org/2000/svg">
        <g clip-path="url(#clip0_881_82952)">
        <path d="M9.67281 15.493L5.52344 20.5003V14.9709C5.52344 14.4622 5.93173 14.0498 6.4355 14.0498H8.76119C9.26495 14.0498 9.67325 14.4622 9.67325 14.9709V15.493H9.67281Z" fill="black" fill-opacity="0.6"/>
        <path d="M13.9964 10.7409C13.9964 11.6451 13.2705 12.3783 12.3752 12.3783C11.8195 12.3783 10.7107 12.3725 10.7107 12.3725L10.709 9.11063C10.709 9.11063 11.4798 9.10352 12.3752 9.10352C13.2705 9.10352 13.9964 9.83668 13.9964 10.7409Z" fill="black" fill-opacity="0.6"/>
        <path d="M15.041 10.7409C15.041 9.83668 15.767 9.10352 16.6623 9.10352C17.218 9.10352 18.3267 9.10929 18.3267 9.10929L18.3285 12.3712C18.3285 12.3712 17.5577 12.3783 16.6623 12.3783C15.767 12.3783 15.041 11.6451 15.041 10.7409Z" fill="black" fill-opacity="0.6"/>
        <path d="M7.95342 9.11328H7.32822C6.43718 9.11328 5.71484 9.84279 5.71484 10.7427C5.71484 11.6426 6.43718 12.3721 7.32822 12.3721H7.95342C8.84446 12.3721 9.5668 11.6426 9.5668 10.7427C9.5668 9.84279 8.84446 9.11328 7.95342 9.11328Z" fill="black" fill-opacity="0.6"/>
        <path d="M16.8293 3.5H7.17021C3.21003 3.5 0 6.74235 0 10.7414C0 14.1691 2.35781 17.0399 5.52472 17.7909V15.1888C3.74152 14.5139 2.46912 12.7747 2.46912 10.741C2.46912 8.12292 4.57834 5.99275 7.17065 5.99275H16.8298C19.4221 5.99275 21.5313 8.12292 21.5313 10.741C21.5313 13.359 19.4221 15.4892 16.8298 15.4892H16.6859V17.9828H16.8298C20.79 17.9828 24 14.7405 24 10.7414C24 6.74191 20.7895 3.5 16.8298 3.5H16.8293Z" fill="black" fill-opacity="0.6"/>
        <path d="M9.67284 15.4893V15.4924L7.60938 17.9825H16.6847V15.4893H9.67284Z" fill="url(#paint0_linear_881_82952)"/>
        </g>
        <defs>
        <linearGradient id="paint0_linear_881_82952" x1="10.3535" y1="14.8019" x2="15.1406" y2="19.5419" gradientUnits="userSpaceOnUse">
        <stop stop-opacity="0"/>
        <stop offset="0.1" stop-opacity="0.25"/>
        <stop offset="0.25" stop-opacity="0.58"/>
        <stop offset="0.39" stop-opacity="0.6"/>
        </linearGradient>
        <clipPath id="clip0_881_82952">
        <rect width="24" height="24" fill="white"/>
        </clipPath>
        </defs>
        </svg>
        """;

    /// <summary>
    /// Declares a 24 by 24 size but a 0 0 20 20 viewBox, so the drawing is scaled up by 1.2; fill
    /// is a fixed gray. The blank line before the closing quotes makes this value end with a
    /// newline, unlike the other markup constants here.
    /// </summary>
    public const string IdaDashboardIcon = """
        <svg width="24" height="24" viewBox="0 0 20 20" fill="none" xmlns="http://www.w3.org/2000/svg">
        <path d="M3.35833 7.27539H0V13.5671H3.35833V7.27539Z" fill="#616161"/>
        <path d="M8.6253 8.775V0H5.26697V11.4C5.94197 10.0917 7.16697 9.11667 8.6253 8.775Z" fill="#616161"/>
        <path d="M13.8743 4.58334H10.516V8.64167H13.8743V4.58334Z" fill="#616161"/>
        <path d="M14.0952 13.839C14.0952 14.3728 13.6667 14.8056 13.1382 14.8056C12.8102 14.8056 12.1557 14.8021 12.1557 14.8021L12.1547 12.8767C12.1547 12.8767 12.6097 12.8725 13.1382 12.8725C13.6667 12.8725 14.0952 13.3053 14.0952 13.839Z" fill="#616161"/>
        <path d="M14.7118 13.839C14.7118 13.3053 15.1403 12.8725 15.6688 12.8725C15.9968 12.8725 16.6513 12.8759 16.6513 12.8759L16.6523 14.8014C16.6523 14.8014 16.1973 14.8056 15.6688 14.8056C15.1403 14.8056 14.7118 14.3728 14.7118 13.839Z" fill="#616161"/>
        <path d="M10.528 12.8783H10.159C9.63304 12.8783 9.20667 13.3089 9.20667 13.8401C9.20667 14.3713 9.63304 14.8019 10.159 14.8019H10.528C11.054 14.8019 11.4804 14.3713 11.4804 13.8401C11.4804 13.3089 11.054 12.8783 10.528 12.8783Z" fill="#616161"/>
        <path d="M15.7674 9.56543H10.0658C7.72818 9.56543 5.83337 11.4793 5.83337 13.8399C5.83337 15.8631 7.22514 17.5578 9.09449 18.001V16.4651C8.04191 16.0667 7.29084 15.0401 7.29084 13.8396C7.29084 12.2942 8.53587 11.0368 10.0661 11.0368H15.7676C17.2978 11.0368 18.5428 12.2942 18.5428 13.8396C18.5428 15.385 17.2978 16.6424 15.7676 16.6424H15.6827V18.1143H15.7676C18.1052 18.1143 20 16.2004 20 13.8399C20 11.4791 18.1047 9.56543 15.7674 9.56543Z" fill="#616161"/>
        <path d="M11.5431 16.643V16.6448L10.3251 18.1147H15.682V16.643H11.5431Z" fill="url(#paint0_linear_242_47)"/>
        <path d="M11.543 16.6435L9.09375 19.5992V16.3353C9.09375 16.035 9.33476 15.7916 9.63212 15.7916H11.0049C11.3023 15.7916 11.5433 16.035 11.5433 16.3353V16.6435H11.543Z" fill="#616161"/>
        <defs>
        <linearGradient id="paint0_linear_242_47" x1="11.9449" y1="16.2372" x2="14.7706" y2="19.0352" gradientUnits="userSpaceOnUse">
        <stop stop-opacity="0"/>
        <stop offset="0.1" stop-opacity="0.25"/>
        <stop offset="0.25" stop-opacity="0.58"/>
        <stop offset="0.39" stop-opacity="0.6"/>
        </linearGradient>
        </defs>
        </svg>
        
        """;

    /// <summary>
    /// These single-line icons use a 0 -960 960 960 viewBox, so path y values run from -960 to 0,
    /// and they render at 24 pixels. They set no fill, so they draw black by default, or take an
    /// inherited CSS fill when inlined in HTML.
    /// </summary>
    public const string ColorsIcon = """
        <svg xmlns="http://www.w3.org/2000/svg" height="24" viewBox="0 -960 960 960" width="24"><path d="M346-140 100-386q-10-10-15-22t-5-25q0-13 5-25t15-22l230-229-75-75q-13-13-13.5-31t12.5-32q13-14 32-14t33 14l367 367q10 10 14.5 22t4.5 25q0 13-4.5 25T686-386L440-140q-10 10-22 15t-25 5q-13 0-25-5t-22-15Zm47-506L179-432h428L393-646Zm399 526q-36 0-61-25.5T706-208q0-27 13.5-51t30.5-47l19-24q9-11 23.5-11.5T816-331l20 25q16 23 30 47t14 51q0 37-26 62.5T792-120Z"/></svg>
        """;

    /// <summary>
    /// The xmlns attribute, which browsers ignore on SVG inside HTML, is what a standalone .svg
    /// file needs, so the same string also works as a separate file.
    /// </summary>
    public const string InkEraserIcon = """
        <svg xmlns="http://www.w3.org/2000/svg" height="24" viewBox="0 -960 960 960" width="24"><path d="M690-240h190v80H610l80-80Zm-500 80-85-85q-23-23-23.5-57t22.5-58l440-456q23-24 56.5-24t56.5 23l199 199q23 23 23 57t-23 57L520-160H190Zm296-80 314-322-198-198-442 456 64 64h262Zm-6-240Z"/></svg>
        """;

    public const string PenSize2Icon = """
        <svg xmlns="http://www.w3.org/2000/svg" height="24" viewBox="0 -960 960 960" width="24"><path d="M212-212q-11-11-11-28t11-28l480-480q11-12 27.5-12t28.5 12q11 11 11 28t-11 28L268-212q-11 11-28 11t-28-11Z"/></svg>
        """;

    /// <summary>
    /// The width and height attributes fix the rendered size at 24 pixels unless CSS overrides
    /// them; the viewBox sets only the drawing's internal coordinates.
    /// </summary>
    public const string RedoIcon = """
        <svg xmlns="http://www.w3.org/2000/svg" height="24" viewBox="0 -960 960 960" width="24"><path d="M648-560H396q-63 0-109.5 40T240-420q0 60 46.5 100T396-280h244q17 0 28.5 11.5T680-240q0 17-11.5 28.5T640-200H396q-97 0-166.5-63T160-420q0-94 69.5-157T396-640h252l-76-76q-11-11-11-28t11-28q11-11 28-11t28 11l144 144q6 6 8.5 13t2.5 15q0 8-2.5 15t-8.5 13L628-428q-11 11-28 11t-28-11q-11-11-11-28t11-28l76-76Z"/></svg>
        """;

    public const string StylusNoteIcon = """
        <svg xmlns="http://www.w3.org/2000/svg" height="24" viewBox="0 -960 960 960" width="24"><path d="m499-287 335-335-52-52-335 335 52 52Zm-379-62q0 29 20 45t66 21q16 2 25.5 14.5T240-240q-1 17-12 28t-27 9q-81-10-121-46.5T40-349q0-65 53.5-105.5T242-503q39-3 58.5-12.5T320-542q0-22-21-34.5T230-596q-16-2-25.5-15t-7.5-29q2-17 14-27.5t28-8.5q83 12 122 44.5t39 89.5q0 53-38.5 83T248-423q-64 5-96 23.5T120-349Zm398 156L353-358l382-382q20-20 47.5-20t47.5 20l70 70q20 20 20 47.5T900-575L518-193Zm-159 33q-17 4-30-9t-9-30l33-159 165 165-159 33Z"/></svg>
        """;

    /// <summary>
    /// Like every markup constant here, the value is the svg element alone with no XML declaration,
    /// which suits inlining inside HTML.
    /// </summary>
    public const string UndoIcon = """
        <svg xmlns="http://www.w3.org/2000/svg" height="24" viewBox="0 -960 960 960" width="24"><path d="M320-200q-17 0-28.5-11.5T280-240q0-17 11.5-28.5T320-280h244q63 0 109.5-40T720-420q0-60-46.5-100T564-560H312l76 76q11 11 11 28t-11 28q-11 11-28 11t-28-11L188-572q-6-6-8.5-13t-2.5-15q0-8 2.5-15t8.5-13l144-144q11-11 28-11t28 11q11 11 11 28t-11 28l-76 76h252q97 0 166.5 63T800-420q0 94-69.5 157T564-200H320Z"/></svg>
        """;
}
