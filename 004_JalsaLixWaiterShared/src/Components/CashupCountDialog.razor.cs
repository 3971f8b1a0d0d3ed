/*
 * Loads the count form for one cash-up, lets the desk enter a quantity for each banknote and an
 * amount for each non-cash tender, and posts these back as declared amounts. OnInitializedAsync
 * fetches the form and seeds the non-cash amounts from their prefill values. Render code reads the
 * _qty and _amt dictionaries and the input callbacks write them, so totals are worked out again on
 * every render. CountAsync builds the declared rows from the same dictionaries, posts them with a
 * per-dialog op id, and opens a comment sub-dialog first if the amounts do not match. The
 * _loading, _notSupported, _form and _error fields decide whether a spinner, a notice, an error or
 * the form is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One count screen for both "Cashup" (first pass) and "Count again"
/// (re-count, which replaces the declared amounts). The desk counts the real
/// notes and coins and enters the other payment totals; the expected amounts
/// only show where the site allows it.
///
/// When the declared amounts do not match, the operator records why in a
/// comment sub-dialog. The dialog returns success once the cashup is counted,
/// so the caller refreshes its list.
///
/// A 404 from the POS is shown as "needs a POS update".
/// </summary>
public class CashupCountDialog : ComponentBase
{
    /// <summary>
    /// The dialog instance that gets Close(Ok(true)) after a successful count, or Cancel from the
    /// Cancel button.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    [Parameter] public Guid CashupId { get; set; }
    /// <summary>
    /// Sent with both the load call and the post, where it picks the "count_again" action over
    /// "count".
    /// </summary>
    [Parameter] public bool Again { get; set; }
    /// <summary>
    /// Passed through unchanged as expected_status on the count post only, not on the comment post.
    /// </summary>
    [Parameter] public int? ExpectedStatus { get; set; }

    /// <summary>
    /// Stays null until a load succeeds, so the load-error and not-supported states also hide the
    /// count button.
    /// </summary>
    private DrawerCashupCountResponse_Api? _form;
    private bool _loading = true;
    private bool _busy;
    private bool _notSupported;
    private string? _error;
    /// <summary>
    /// Banknote quantities keyed by banknote_id. A missing key reads as null: the field shows its
    /// placeholder and the value counts as 0 in the totals.
    /// </summary>
    private readonly Dictionary<Guid, int?> _qty = [];
    /// <summary>
    /// Non-cash amounts keyed by payment_id. A missing or null entry leaves that tender out of
    /// Declared() altogether.
    /// </summary>
    private readonly Dictionary<Guid, decimal?> _amt = [];
    /// <summary>
    /// Created once per dialog instance, so a retry after a failed post sends the same op_id.
    /// </summary>
    private readonly Guid _opId = Guid.NewGuid();

    protected override async Task OnInitializedAsync()
    {
        var result = await Api.GetBackOfficeCashupCountAsync(CashupId, Again);
        // Cleared before branching, so every outcome leaves the spinner view.
        _loading = false;
        // The not-supported view takes over and _form stays null.
        if (result.HttpStatus == 404) { _notSupported = true; return; }
        // An HTTP success whose body has IsError set also goes to the else branch and shows that
        // body's Message.
        if (result.Success && result.Value is { IsError: false } form)
        {
            _form = form;
            // Only non-cash tenders with a prefill are seeded. Cash always comes from the banknote
            // counts.
            foreach (var tender in OtherTenders)
                if (tender.prefill is { } value) _amt[tender.payment_id] = value;
        }
        else
        {
            // A 403 gets fixed text. Otherwise the body message is used, then the transport error;
            // if both are null, the render shows its own fallback text.
            _error = result.HttpStatus == 403
                ? "You do not have permission to count a cash drawer."
                : result.Value?.Message ?? result.Error;
        }
    }

    internal IEnumerable<Banknote_Api> Banknotes => _form?.banknotes ?? [];
    /// <summary>
    /// Only the first tender flagged is_cash gets the banknote total.
    /// </summary>
    private CashupTender_Api? Cash => _form?.tenders?.FirstOrDefault(t => t.is_cash);

    private IEnumerable<CashupTender_Api> OtherTenders =>
        _form?.tenders?.Where(t => !t.is_cash) ?? [];

    private int? Qty(Guid id)
        => _qty.TryGetValue(id, out var value) ? value : null;

    private void SetQty(Guid id, int? v)
    {
        // A negative entry is clamped to 0. A null entry (a cleared field) is kept as null.
        _qty[id] = v is < 0 ? 0 : v;
    }

    private decimal? Amount(Guid id)
        => _amt.TryGetValue(id, out var value) ? value : null;

    private void SetAmount(Guid id, decimal? v)
    {
        // Uses the same clamping as SetQty: -5 becomes 0, and null stays null.
        _amt[id] = v is < 0 ? 0 : v;
    }

    /// <summary>
    /// For example, 7 notes at rate 20 give 140. An unset count gives 0.
    /// </summary>
    private decimal BanknoteValue(Banknote_Api b)
        => (Qty(b.banknote_id) ?? 0) * b.banknote_rate;

    /// <summary>
    /// Rounded once after summing. For example, 3 × 0.05 plus 2 × 10 gives 20.15.
    /// </summary>
    internal decimal CashTotal => Math.Round(Banknotes.Sum(BanknoteValue), 2);

    /// <summary>
    /// The cash row is added whenever a cash tender exists, even when the total is 0. A non-cash
    /// row is added only when an amount is set, so clearing a field drops that tender instead of
    /// declaring 0.
    /// </summary>
    internal List<DeclaredAmount_Api> Declared()
    {
        var rows = new List<DeclaredAmount_Api>();
        if (Cash is { } cash)
            rows.Add(new DeclaredAmount_Api { payment_id = cash.payment_id, amount = CashTotal });
        foreach (var t in OtherTenders)
            if (Amount(t.payment_id) is { } amount)
                rows.Add(new DeclaredAmount_Api { payment_id = t.payment_id, amount = Math.Round(amount, 2) });
        return rows;
    }

    private async Task CountAsync()
    {
        // Blocks a second click while a post is in flight, and any post before the form has
        // loaded.
        if (_form == null || _busy) return;
        _busy = true;
        // Clears the previous error so the alert shows only the outcome of this attempt.
        _error = null;
        try
        {
            var result = await Api.BackOfficeCashupActionAsync(new BackOfficeCashupActionRequest_Api
            {
                cashup_id = CashupId,
                action = Again ? "count_again" : "count",
                declared = Declared().ToArray(),
                expected_status = ExpectedStatus,
                op_id = _opId
            });
            // Unlike the load path, a 404 here keeps the form open and shows the message inline.
            if (result.HttpStatus == 404)
            {
                _error = "This needs a POS update at this site.";
                return;
            }
            // The dialog stays open with the entered values kept, so the operator can press the
            // button again.
            if (!result.Success || result.Value is not { IsError: false } done)
            {
                _error = result.Value?.Message ??
                    (result.HttpStatus == 403
                        ? "You do not have permission to count a cash drawer."
                        : result.Error);
                return;
            }

            // The declared amounts did not match the expected amounts.
            // Record why in a sub-dialog and save the answer through the
            // same RPC, with the comment this time.
            if (done.amounts_mismatch)
            {
                var options = new DialogOptions
                {
                    CloseOnEscapeKey = true,
                    MaxWidth = MaxWidth.ExtraSmall,
                    FullWidth = true
                };
                // The outer await gets the dialog reference; the inner await waits until that
                // dialog closes.
                var dialog = await (await DialogService.ShowAsync<CashupCommentDialog>("Cashup", options)).Result;
                // A cancelled or blank comment is skipped, but the count still counts as done and
                // the dialog still closes.
                if (dialog is { Canceled: false, Data: string comment } && !string.IsNullOrWhiteSpace(comment))
                {
                    // This second post sends only the id, the action and the trimmed comment.
                    var commented = await Api.BackOfficeCashupActionAsync(new BackOfficeCashupActionRequest_Api
                    {
                        cashup_id = CashupId,
                        action = "comment",
                        comment = comment.Trim()
                    });
                    // A failed comment save only raises a warning; the success path below still
                    // runs.
                    if (commented is not { Success: true, Value: { IsError: false } })
                        Snackbar.Add(commented.Value?.Message ?? "The comment could not be saved.", Severity.Warning);
                }
            }
            Snackbar.Add(done.Message ?? "The cash-up has been counted.", Severity.Success);
            MudDialog.Close(DialogResult.Ok(true));
        }
        finally
        {
            // Runs on every early return too, so both buttons are enabled again after a failure.
            _busy = false;
        }
    }

    /// <summary>
    /// Both fragments are method groups that read the current state each time the dialog renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// The checks run in order: loading, then not supported, then no form (error), then the full
    /// form.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        if (_loading)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-center pa-4");
            builder.OpenComponent<MudProgressCircular>(2);
            builder.AddComponentParameter(3, "Indeterminate", true);
            builder.AddComponentParameter(4, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (_notSupported)
        {
            builder.OpenComponent<MudAlert>(5);
            builder.AddComponentParameter(6, "Severity", Severity.Info);
            builder.AddComponentParameter(7, "Variant", Variant.Outlined);
            builder.AddComponentParameter(8, "ChildContent",
                (RenderFragment)(text => text.AddContent(0, "This needs a POS update at this site.")));
            builder.CloseComponent();
            return;
        }

        // A local copy, captured by the title fragment below.
        var form = _form;
        if (form == null)
        {
            builder.OpenComponent<ApiErrorAlert>(9);
            // The fallback covers a failed load that left _error null, for example a success with
            // no body and no transport error.
            builder.AddComponentParameter(10, "Error", _error ?? "Couldn't open the cash-up.");
            builder.AddComponentParameter(11, "Dense", true);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.body2);
        builder.AddComponentParameter(14, "Class", "mb-3");
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenElement(0, "b");
            title.AddContent(1, form.label);
            title.CloseElement();
            title.AddContent(2, " · Cashup #");
            title.AddContent(3, form.cashup_nr);
            title.AddContent(4, Again ? " · counting again: the declared amounts are replaced" : "");
        }));
        builder.CloseComponent();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "bo8b-count");
        builder.AddMarkupContent(18, "<div class=\"bo8b-count-head\">Cash - count the notes and coins</div>");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "bo8b-count-notes");
        // Highest rate first. Each row sits in its own region so its sequence numbers do not clash
        // between iterations.
        foreach (var note in Banknotes.OrderByDescending(x => x.banknote_rate))
        {
            builder.OpenRegion(21);
            RenderBanknoteRow(builder, note);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "bo8b-count-row bo8b-count-total");
        builder.AddMarkupContent(24, "<span class=\"bo8b-count-name\">Cash total</span><span></span>");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "bo8b-count-amt");
        builder.AddContent(27, CashTotal.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();

        // Shown only when the site allows it and a cash tender exists. A null expected value is
        // shown and compared as 0.
        if (form.show_expected && Cash is { } cash)
        {
            var expected = cash.expected ?? 0;
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "bo8b-count-exp");
            builder.AddContent(30, "Expected ");
            builder.AddContent(31, expected.ToString("N2"));
            builder.AddContent(32, " ");
            builder.OpenComponent<ShortOverChip>(33);
            builder.AddComponentParameter(34, "Counted", CashTotal);
            builder.AddComponentParameter(35, "Expected", expected);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The heading is drawn only when at least one non-cash tender exists.
        if (OtherTenders.Any())
        {
            builder.AddMarkupContent(36, "<div class=\"bo8b-count-head mt-3\">Other payments</div>");
            foreach (var tender in OtherTenders)
            {
                builder.OpenRegion(37);
                RenderTenderRow(builder, tender, form.show_expected);
                builder.CloseRegion();
            }
        }
        builder.CloseElement();

        // With expected amounts hidden, this caption explains why no comparison is shown.
        if (!form.show_expected)
        {
            builder.OpenComponent<MudText>(38);
            builder.AddComponentParameter(39, "Typo", Typo.caption);
            builder.AddComponentParameter(40, "Class", "mt-2 d-block");
            builder.AddComponentParameter(41, "Style", "opacity:.75;");
            builder.AddComponentParameter(42, "ChildContent",
                (RenderFragment)(hint => hint.AddContent(0, "Blind count: this site does not show the expected amounts.")));
            builder.CloseComponent();
        }

        // Reached only once the form has loaded, so this shows post errors. Load errors use the
        // branch above.
        if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(43);
            builder.AddComponentParameter(44, "Error", _error);
            builder.AddComponentParameter(45, "Dense", true);
            builder.AddComponentParameter(46, "Class", "mt-3");
            builder.CloseComponent();
        }
    }

    private void RenderBanknoteRow(RenderTreeBuilder builder, Banknote_Api note)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bo8b-count-row bo8b-count-row--note");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "bo8b-count-name");
        builder.AddContent(4, note.banknote_name);
        builder.CloseElement();

        // The field bounds each denomination to 0 through 100000. SetQty itself clamps only
        // negatives.
        builder.OpenComponent<AppNumericField<int?>>(5);
        builder.AddComponentParameter(6, "Value", Qty(note.banknote_id));
        builder.AddComponentParameter(7, "ValueChanged",
            EventCallback.Factory.Create<int?>(this, v => SetQty(note.banknote_id, v)));
        builder.AddComponentParameter(8, "Min", (int?)0);
        builder.AddComponentParameter(9, "Max", (int?)100000);
        builder.AddComponentParameter(10, "HideSpinButtons", true);
        builder.AddComponentParameter(11, "Margin", Margin.Dense);
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "Placeholder", "0");
        builder.AddComponentParameter(14, "Class", "bo8b-count-input");
        builder.AddComponentParameter(15, "aria-label", note.banknote_name + " quantity");
        builder.CloseComponent();

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "bo8b-count-amt");
        builder.AddContent(18, BanknoteValue(note).ToString("N2"));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderTenderRow(RenderTreeBuilder builder, CashupTender_Api tender, bool showExpected)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bo8b-count-row");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "bo8b-count-name");
        builder.AddContent(4, tender.name);
        builder.CloseElement();

        // Amount fields have a lower bound of 0 but no upper bound.
        builder.OpenComponent<AppNumericField<decimal?>>(5);
        builder.AddComponentParameter(6, "Value", Amount(tender.payment_id));
        builder.AddComponentParameter(7, "ValueChanged",
            EventCallback.Factory.Create<decimal?>(this, v => SetAmount(tender.payment_id, v)));
        builder.AddComponentParameter(8, "Min", (decimal?)0m);
        builder.AddComponentParameter(9, "Format", "N2");
        builder.AddComponentParameter(10, "HideSpinButtons", true);
        builder.AddComponentParameter(11, "Margin", Margin.Dense);
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "Class", "bo8b-count-input");
        builder.AddComponentParameter(14, "aria-label", tender.name);
        builder.CloseComponent();

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "bo8b-count-amt");
        if (showExpected)
        {
            var expected = tender.expected ?? 0;
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "style", "opacity:.75;");
            builder.AddContent(19, "exp. ");
            builder.AddContent(20, expected.ToString("N2"));
            builder.CloseElement();
            builder.OpenComponent<ShortOverChip>(21);
            // An empty field is compared as 0 against the expected amount.
            builder.AddComponentParameter(22, "Counted", Amount(tender.payment_id) ?? 0);
            builder.AddComponentParameter(23, "Expected", expected);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        // Cancel is disabled while a post is running, so the dialog cannot close mid-save.
        builder.AddComponentParameter(1, "Disabled", _busy);
        builder.AddComponentParameter(2, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        builder.AddComponentParameter(3, "ChildContent",
            (RenderFragment)(label => label.AddContent(0, "Cancel")));
        builder.CloseComponent();

        // The count button exists only once a form has loaded.
        if (_form != null)
        {
            builder.OpenComponent<MudButton>(4);
            builder.AddComponentParameter(5, "Color", Color.Primary);
            builder.AddComponentParameter(6, "Variant", Variant.Filled);
            builder.AddComponentParameter(7, "Disabled", _busy);
            builder.AddComponentParameter(8, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, CountAsync));
            builder.AddComponentParameter(9, "ChildContent",
                (RenderFragment)(label => label.AddContent(0, _busy ? "Saving…" : Again ? "Count again" : "Cashup")));
            builder.CloseComponent();
        }
    }
}
