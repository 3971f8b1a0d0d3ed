using Microsoft.AspNetCore.Components;
using MudBlazor;
using QRCoder;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components.Support;

public partial class SupportQrDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the MudBlazor dialog host when the component is shown as a dialog;
    /// null-forgiving because it is never set outside that context.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string SiteId { get; set; } = null!;
    [Parameter] public string? VenueName { get; set; }

    private string Link => SupportRequests.QrLink(SiteId);
    private string? _qrSvg;

    /// <summary>
    /// Regenerated on every parameter set so a changed SiteId always yields a matching code.
    /// </summary>
    protected override void OnParametersSet() => _qrSvg = QrSvg(Link);

    /// <summary>
    /// Generates the support QR as an SVG markup string (or null if generation fails).
    ///
    /// Uses QRCoder's SvgQRCode.GetGraphic() which returns a plain SVG string — NO rasterisation step.
    ///
    /// The resulting markup is rendered as inline HTML in the dialog on a white card, so the code
    /// reads as black-on-white in every theme.
    /// </summary>
    public static string? QrSvg(string link)
    {
        // Any generation failure yields null, and the markup then omits the QR card while still
        // showing the address text.
        try
        {
            using var generator = new QRCodeGenerator();
            // Medium error correction lets the code survive some glare or smudging on screen.
            using var data = generator.CreateQrCode(link, QRCodeGenerator.ECCLevel.M);
            return PosQr.Scalable(new SvgQRCode(data).GetGraphic(8));
        }
        catch { return null; }
    }
}
