/*
 * Loads the licence record for one paired terminal, shows its status, and lets the user paste a
 * licence string to save it or clear it. OnInitializedAsync fetches the record; if that fails, it
 * builds an empty record from the parameters so the input field still renders. Apply and Clear
 * both go through SaveAsync, which on success replaces the shown record and text with what the
 * server returned. Rendering is written by hand with RenderTreeBuilder. BuildRenderTree passes
 * BuildContent and BuildActions to MudDialog as its two fragments, and the sequence numbers do not
 * overlap across the builders.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Shows the paired terminal's licence and lets you apply a newly purchased one, or clear it.
/// </summary>
public class TerminalLicenseDialog : ComponentBase
{
    /// <summary>
    /// The record being shown. It is null only until loading ends, because a failed load
    /// substitutes a placeholder record.
    /// </summary>
    private TerminalLicense_Api? _lic;
    private bool _loading = true;
    /// <summary>
    /// Holds the text field's contents. It starts as the server's license_base64, so the current
    /// licence appears pre-filled.
    /// </summary>
    private string? _blob;
    private bool _busy;
    /// <summary>
    /// Set only by a successful save, and reset at the start of the next save, so the success alert
    /// does not stay on screen through a later failure.
    /// </summary>
    private bool _saved;
    private string? _error;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The paired Terminal this licence is for.</summary>
    [Parameter] public Guid TerminalId { get; set; }

    /// <summary>Its #nr.</summary>
    [Parameter] public int TerminalNr { get; set; }

    protected override async Task OnInitializedAsync()
    {
        var res = await Api.GetTerminalLicenseAsync(TerminalId);
        // A load counts as successful only when the call succeeded, the payload is not flagged as
        // an error, and it carries an item. Anything else falls to the error branch, which prefers
        // the payload message, then the transport error, then a fixed text.
        if (res.Success && res.Value?.IsError == false && res.Value.Item is not null) { _lic = res.Value.Item; _blob = _lic.license_base64; }
        else { _error = res.Value?.Message ?? res.Error ?? "Couldn't load the licence."; _lic = new TerminalLicense_Api { terminal_id = TerminalId, terminal_nr = TerminalNr }; }
        // This is cleared on both paths, so the spinner is always replaced by the summary and
        // input once the call returns.
        _loading = false;
    }

    /// <summary>
    /// The trimmed text is sent. A blank value cannot get here from the UI, because the Apply
    /// button is disabled when _blob is null or whitespace.
    /// </summary>
    private async Task Apply() => await SaveAsync(_blob?.Trim());
    /// <summary>
    /// Emptying _blob first clears the text field. SetTerminalLicenseAsync then receives null
    /// instead of the old text.
    /// </summary>
    private async Task Clear() { _blob = null; await SaveAsync(null); }

    private async Task SaveAsync(string? blob)
    {
        // Flags are reset and a render is forced before the await, so the buttons are already
        // disabled and the label reads "Saving…" while the request runs.
        _error = null; _saved = false; _busy = true; StateHasChanged();
        try
        {
            var res = await Api.SetTerminalLicenseAsync(TerminalId, blob);
            // On success the server's returned record replaces both the summary and the field
            // text, so the dialog shows what was stored rather than what was typed.
            if (res.Success && res.Value?.IsError == false && res.Value.Item is not null) { _lic = res.Value.Item; _blob = _lic.license_base64; _saved = true; }
            else _error = res.Value?.Message ?? res.Error ?? "Couldn't save the licence.";
        }
        finally { _busy = false; StateHasChanged(); }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers here (0, 1, 68) sit outside the ranges used by BuildContent (2–67) and
        // BuildActions (69–88).
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildContent);
        builder.AddAttribute(68, "DialogActions", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder b)
    {
        b.OpenComponent<MudText>(2);
        b.AddComponentParameter(3, "Typo", Typo.subtitle2);
        b.AddComponentParameter(4, "Class", "mb-1");
        b.AddAttribute(5, "ChildContent", (RenderFragment)(t => { t.AddContent(6, "Terminal #"); t.AddContent(7, TerminalNr); }));
        b.CloseComponent();

        // While loading, only the title and spinner render, and the method returns before the
        // summary or input.
        if (_loading)
        {
            b.OpenElement(8, "div");
            b.AddAttribute(9, "style", "display:flex; align-items:center; gap:8px; padding:8px 0;");
            b.OpenComponent<MudProgressCircular>(10);
            b.AddComponentParameter(11, "Indeterminate", true);
            b.AddComponentParameter(12, "Size", Size.Small);
            b.CloseComponent();
            b.OpenComponent<MudText>(13);
            b.AddComponentParameter(14, "Typo", Typo.caption);
            b.AddAttribute(15, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(16, "Loading…")));
            b.CloseComponent();
            b.CloseElement();
            return;
        }

        // This guard covers the frames before OnInitializedAsync finishes. After that, _lic is
        // never null.
        if (_lic is null) return;

        b.OpenComponent<MudPaper>(17);
        b.AddComponentParameter(18, "Class", "pa-3 mb-3");
        b.AddComponentParameter(19, "Elevation", 0);
        b.AddComponentParameter(20, "Style", "background:var(--mud-palette-background-grey);");
        b.AddAttribute(21, "ChildContent", (RenderFragment)BuildLicenseSummary);
        b.CloseComponent();

        b.OpenComponent<MudTextField<string>>(49);
        b.AddComponentParameter(50, "Label", "Licence key");
        b.AddComponentParameter(51, "Lines", 4);
        b.AddComponentParameter(52, "Variant", Variant.Outlined);
        b.AddComponentParameter(53, "Placeholder", "Paste the signed licence here");
        b.AddComponentParameter(54, "Class", "mb-2");
        b.AddComponentParameter(55, "Value", _blob);
        // The callback updates _blob on each change and re-renders this component, which
        // re-evaluates the Apply button's Disabled state.
        b.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _blob = v));
        b.CloseComponent();

        // After a failed load this alert appears beneath an empty input, so the user can still
        // paste and apply a licence.
        if (_error != null)
        {
            b.OpenComponent<ApiErrorAlert>(57);
            b.AddComponentParameter(58, "Error", _error);
            b.AddComponentParameter(59, "Dense", true);
            b.AddComponentParameter(60, "Class", "mt-1");
            b.CloseComponent();
        }

        if (_saved)
        {
            b.OpenComponent<MudAlert>(61);
            b.AddComponentParameter(62, "Severity", Severity.Success);
            b.AddComponentParameter(63, "Variant", Variant.Outlined);
            b.AddComponentParameter(64, "Dense", true);
            b.AddComponentParameter(65, "Class", "mt-1");
            b.AddAttribute(66, "ChildContent", (RenderFragment)(t => t.AddContent(67, "Licence saved.")));
            b.CloseComponent();
        }
    }

    private void BuildLicenseSummary(RenderTreeBuilder b)
    {
        // The null-forgiving operator relies on this fragment being rendered only after
        // BuildContent has returned early for a null _lic.
        var lic = _lic!;
        if (lic.has_license)
        {
            b.OpenElement(22, "div");
            b.AddAttribute(23, "class", "d-flex align-center mb-1");
            b.AddAttribute(24, "style", "gap:8px;");
            b.OpenComponent<MudIcon>(25);
            // license_valid picks one of two inline SVG icons, and the colour below follows the
            // same flag.
            b.AddComponentParameter(26, "Icon", lic.license_valid
                ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>"
                : "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><path d=\"M12,2L4,5v6.09c0,5.05,3.41,9.76,8,10.91c4.59-1.15,8-5.86,8-10.91V5L12,2z M15.5,14.09l-1.41,1.41L12,13.42L9.91,15.5 L8.5,14.09L10.59,12L8.5,9.91L9.91,8.5L12,10.59l2.09-2.09l1.41,1.41L13.42,12L15.5,14.09z\"/></g>");
            b.AddComponentParameter(27, "Color", lic.license_valid ? Color.Success : Color.Error);
            b.AddComponentParameter(28, "Size", Size.Small);
            b.CloseComponent();
            b.OpenComponent<MudText>(30);
            b.AddComponentParameter(31, "Typo", Typo.body2);
            b.AddAttribute(32, "ChildContent", (RenderFragment)(t => t.AddContent(33, lic.license_status)));
            b.CloseComponent();
            b.CloseElement();

            b.OpenComponent<MudText>(35);
            b.AddComponentParameter(36, "Typo", Typo.caption);
            b.AddComponentParameter(37, "Style", "opacity:0.8;");
            b.AddAttribute(38, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(39, lic.company_name);
                // Blank VAT and expiry values are left out with their separators. For example, a
                // company "Acme" with no VAT, crno 3 and expiry "2030" renders "Acme · POS #3 ·
                // expires 2030".
                t.AddContent(40, string.IsNullOrWhiteSpace(lic.company_vat) ? "" : " · VAT " + lic.company_vat);
                t.AddMarkupContent(41, " · POS #");
                t.AddContent(42, lic.license_crno);
                t.AddContent(43, string.IsNullOrWhiteSpace(lic.license_expire) ? "" : " · expires " + lic.license_expire);
            }));
            b.CloseComponent();
            return;
        }

        b.OpenComponent<MudText>(44);
        b.AddComponentParameter(45, "Typo", Typo.body2);
        b.AddComponentParameter(46, "Style", "opacity:0.7;");
        b.AddAttribute(47, "ChildContent", (RenderFragment)(t => t.AddContent(48, "No licence set.")));
        b.CloseComponent();
    }

    private void BuildActions(RenderTreeBuilder b)
    {
        // Clear is offered only when a licence is currently set. The ?? false handles _lic still
        // being null before loading ends.
        if (_lic?.has_license ?? false)
        {
            b.OpenComponent<MudButton>(69);
            b.AddComponentParameter(70, "Color", Color.Error);
            b.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            b.AddComponentParameter(72, "Disabled", _busy);
            b.AddAttribute(73, "ChildContent", (RenderFragment)(t => t.AddContent(74, "Clear")));
            b.CloseComponent();
        }

        b.OpenComponent<MudSpacer>(75);
        b.CloseComponent();

        b.OpenComponent<MudButton>(77);
        // Closing cancels the dialog without a result, whether or not a save happened.
        b.AddComponentParameter(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        b.AddAttribute(79, "ChildContent", (RenderFragment)(t => t.AddContent(80, "Close")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(82);
        b.AddComponentParameter(83, "Color", Color.Primary);
        b.AddComponentParameter(84, "Variant", Variant.Filled);
        // Disabled while a save is in flight or when the field is blank, which keeps duplicate or
        // empty applies from being sent.
        b.AddComponentParameter(85, "Disabled", _busy || string.IsNullOrWhiteSpace(_blob));
        b.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
        b.AddAttribute(87, "ChildContent", (RenderFragment)(t => t.AddContent(88, _busy ? "Saving…" : "Apply")));
        b.CloseComponent();
    }
}
