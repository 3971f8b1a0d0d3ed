using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Support;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using static JalsaLix.Waiter.Shared.Components.PairDeviceDialog;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The pairing code as a link (<see cref="PairingLink"/>) and its QR code, beside the code in
/// <see cref="PairDeviceDialog"/>: the device scans or opens it and pairs without typing the code
/// or finding the service. Nothing is shown when no link could be made.
/// </summary>
public class PairingLinkPanel : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    [Parameter] public string? Link { get; set; }
    [Parameter] public DeviceRole Role { get; set; }
    /// <summary>The terminal the link pairs as ("POS #3").</summary>
    [Parameter] public string? Title { get; set; }
    /// <summary>When the code stops working, as shown beside the code.</summary>
    [Parameter] public string? Expires { get; set; }

    private string? _qr;
    private string? _qrFor;

    /// <summary>
    /// The link for a fresh pairing code: the service's addresses on the venue network first, its
    /// internet address as the second route. Null when the service reported no usable address.
    /// </summary>
    public static string? Build(TillPairingCodeResponse_Api code, List<string> lanIps, int apiPort, DeviceRole role)
        => PairingLink.Build(code.code, code.expires_unix, code.service_machine, code.internet_base_url,
            lanIps, apiPort, tablet: role == DeviceRole.TakeOrders,
            web: DevHost.IsActive ? PairingLink.WebDev : PairingLink.WebLive);

    protected override void OnParametersSet()
    {
        if (Link != _qrFor)
        {
            _qrFor = Link;
            // The code drawn at its own size overflows the 160px card: it is made to fill the card.
            _qr = Link is null ? null : SupportQrDialog.QrSvg(Link)?.Replace("<svg ", "<svg style=\"width:100%;height:100%;\" ");
        }
    }

    private async Task CopyAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", Link);
            Snackbar.Add("Pairing link copied.", Severity.Success);
        }
        catch (JSException)
        {
            Snackbar.Add("Couldn't copy - select the link and copy it.", Severity.Warning);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Link is null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center flex-wrap mt-3 pd-link");
        builder.AddAttribute(2, "style", "gap:12px;");
        if (_qr is not null)
        {
            builder.OpenElement(3, "div");
            // A white card, so the code reads black on white in either look.
            builder.AddAttribute(4, "style", "background:#fff; padding:8px; border-radius:8px; line-height:0; width:160px; height:160px;");
            builder.AddMarkupContent(5, _qr);
            builder.CloseElement();
        }
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "style", "flex:1; min-width:200px;");
        builder.OpenComponent<MudText>(8);
        builder.AddComponentParameter(9, "Typo", Typo.body2);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(t => t.AddContent(11,
            (Role == DeviceRole.TakeOrders
                ? "Or scan this with the tablet's camera"
                : "Or scan this with the device's camera")
            + (string.IsNullOrWhiteSpace(Title) ? "" : $" to pair it as {Title}")
            + (string.IsNullOrWhiteSpace(Expires) ? "." : $" before {Expires}."))));
        builder.CloseComponent();
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "mt-1");
        builder.AddAttribute(14, "style", "font-family:monospace; font-size:0.75rem; word-break:break-all; user-select:all;");
        builder.AddContent(15, Link);
        builder.CloseElement();
        builder.OpenComponent<MudButton>(16);
        builder.AddComponentParameter(17, "Size", Size.Small);
        builder.AddComponentParameter(18, "Variant", Variant.Text);
        builder.AddComponentParameter(19, "StartIcon", Icons.Material.Filled.ContentCopy);
        builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(t => t.AddContent(22, "Copy link")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
