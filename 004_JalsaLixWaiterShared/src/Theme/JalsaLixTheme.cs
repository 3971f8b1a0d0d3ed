using MudBlazor;

namespace JalsaLix.Waiter.Shared.Theme;

/// <summary>
/// The MudBlazor theme both layouts hand to MudThemeProvider, so the login pages and the app
/// share one look.
/// </summary>
public static class JalsaLixTheme
{
    public static readonly MudTheme Theme = new()
    {
        // The POS's own blue (its item keys) and orange (its function keys).
        PaletteLight = new PaletteLight
        {
            Primary = "#4466DD",
            Secondary = "#FF8C00",
            Tertiary = "#8A2BE2",
            AppbarBackground = "#4466DD",
            Success = "#008000",
            Error = "#D32F2F",
        },
        PaletteDark = new PaletteDark
        {
            Primary = "#7B93F0",
            Secondary = "#FFA733",
            Tertiary = "#B07CF0",
        },
        LayoutProperties = new LayoutProperties { DefaultBorderRadius = "6px" },
    };
}
