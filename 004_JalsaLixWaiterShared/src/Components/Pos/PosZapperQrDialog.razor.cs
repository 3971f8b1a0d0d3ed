/*
 * Fetches the Zapper payment code for one order and shows it as a QR image with the amount to pay.
 * `LoadAsync` runs on initialisation and again from Retry. It moves the component through three
 * states: loading, error, or a rendered QR. The render reads only `_loading`, `_error` and
 * `_qrSvg`, checked in that order. The `Amount` parameter is displayed until the gateway's own
 * amount arrives.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using QRCoder;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Shows the customer-facing Zapper payment QR for an open order. The code comes from
/// <see cref="JalsaLixApi.GetZapperPayQrAsync"/> and is rendered with QRCoder.
/// </summary>
public class PosZapperQrDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    /// <summary>The open order to pay.</summary>
    [Parameter] public Guid OrderId { get; set; }

    /// <summary>Shown until the gateway returns the amount the QR encodes.</summary>
    [Parameter] public decimal Amount { get; set; }

    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render, before the fetch finishes, shows the spinner.
    /// </summary>
    private bool _loading = true;
    private string? _error;
    private string? _qrSvg;
    /// <summary>
    /// Stays null until the gateway answers. The display falls back to the `Amount` parameter until
    /// then.
    /// </summary>
    private decimal? _amount;

    protected override Task OnInitializedAsync() => LoadAsync();

    /// <summary>
    /// Two failure layers are handled: the API call itself failing, and the gateway returning an
    /// error or an empty code.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _error = null;
        _qrSvg = null;
        // Renders the reset state at once, so a Retry clears the old error and shows the spinner
        // while awaiting.
        StateHasChanged();
        try
        {
            var res = await Api.GetZapperPayQrAsync(OrderId);
            if (!res.Success || res.Value is null)
            {
                _error = ApiErrorText.Friendly(res.Error);
                return;
            }
            if (res.Value.IsError || string.IsNullOrEmpty(res.Value.code))
            {
                // Uses the gateway's message when one is present, otherwise a generic text.
                _error = res.Value.Message ?? "Could not get the Zapper code.";
                return;
            }

            // Set before QR generation. If generation throws, the gateway amount stays on screen
            // next to the error.
            _amount = res.Value.amount_brutto;
            using var gen = new QRCodeGenerator();
            // Error-correction level Q lets roughly a quarter of the code be damaged and still
            // scan.
            using var data = gen.CreateQrCode(res.Value.code, QRCodeGenerator.ECCLevel.Q);
            // The argument to `GetGraphic` is the pixel size of each QR module in the generated
            // SVG.
            _qrSvg = PosQr.Scalable(new SvgQRCode(data).GetGraphic(6));
        }
        catch
        {
            // Any exception lands here, including one from the API call, and always shows this
            // render message.
            _error = "Could not render the Zapper code.";
        }
        finally
        {
            // Also runs after the early returns, so loading is switched off on every path.
            _loading = false;
            StateHasChanged();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(42, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(43);
            actions.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog?.Cancel()));
            actions.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, "Close")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder b)
    {
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "d-flex flex-column align-center");
        b.AddAttribute(4, "style", "gap:12px;");

        b.OpenComponent<MudText>(5);
        b.AddComponentParameter(6, "Typo", Typo.h4);
        b.AddComponentParameter(7, "Class", "tqr-amount");
        b.AddComponentParameter(8, "Style", "font-variant-numeric:tabular-nums;");
        // Formatted with two decimals in the current culture, e.g. 123.5 shows as "123.50".
        b.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, (_amount ?? Amount).ToString("N2"))));
        b.CloseComponent();

        // Loading wins over error and QR, and an error wins over a QR, so only one state is ever
        // drawn.
        if (_loading)
        {
            b.OpenComponent<MudProgressCircular>(11);
            b.AddComponentParameter(12, "Indeterminate", true);
            b.CloseComponent();

            b.OpenComponent<MudText>(14);
            b.AddComponentParameter(15, "Typo", Typo.body2);
            b.AddComponentParameter(16, "Class", "mud-text-secondary");
            b.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, "Getting the Zapper code…")));
            b.CloseComponent();
        }
        else if (_error != null)
        {
            b.OpenComponent<MudAlert>(19);
            b.AddComponentParameter(20, "Severity", Severity.Error);
            b.AddComponentParameter(21, "Variant", Variant.Outlined);
            b.AddComponentParameter(22, "Dense", true);
            b.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, _error)));
            b.CloseComponent();

            b.OpenComponent<MudButton>(26);
            b.AddComponentParameter(27, "Variant", Variant.Outlined);
            // Retry runs the whole fetch again, resetting the error and QR first.
            b.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            b.AddAttribute(29, "ChildContent", (RenderFragment)(text => text.AddContent(30, "Retry")));
            b.CloseComponent();
        }
        else if (_qrSvg != null)
        {
            b.OpenElement(31, "div");
            b.AddAttribute(32, "class", "tqr-card");
            b.AddAttribute(33, "style", "background:#fff; padding:12px; border-radius:8px; line-height:0;");
            // Inserted as raw markup, so the SVG renders as an image rather than encoded text.
            b.AddContent(34, (MarkupString)_qrSvg);
            b.CloseElement();

            b.OpenComponent<MudText>(36);
            b.AddComponentParameter(37, "Typo", Typo.body2);
            b.AddComponentParameter(38, "Class", "mud-text-secondary");
            b.AddComponentParameter(39, "Align", Align.Center);
            b.AddAttribute(40, "ChildContent", (RenderFragment)(text =>
                text.AddContent(41, "Scan with the Zapper app to pay this exact amount.")));
            b.CloseComponent();
        }

        b.CloseElement();
    }
}
