using System.Text.Json;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One section (header, middle or footer) of one receipt type's printed lines: edit, reorder,
/// copy and paste them beside a preview of the slip, then save the section as a whole.
/// </summary>
public partial class ReceiptLinesEditor : ComponentBase
{
    /// <summary>The receipt type: guestcheck, salesreceipt or kitchen.</summary>
    [Parameter] public string Kind { get; set; } = "";
    /// <summary>header, middle or footer.</summary>
    [Parameter] public string Section { get; set; } = "";

    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private IDialogService Dialogs { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IAppStorage Storage { get; set; } = null!;
    [Inject] private SiteStore Sites { get; set; } = null!;

    private ReceiptLinesGroup_Api? _group;
    private List<ReceiptLine_Api> _lines = new();
    /// <summary>The lines as the till last had them, to tell an edit from none and to revert.</summary>
    private string _saved = "[]";
    private int? _focus;
    private bool _loading = true;
    private bool _busy;
    private string? _loadError, _saveError;

    private bool IsDirty => Json(_lines) != _saved;
    private string? CompanyName => Sites.GetSelected()?.Name;
    private ReceiptTokens Tokens => ReceiptTokens.For(_group?.placeholders, CompanyName ?? "");

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        _loading = true;
        _loadError = null;
        var result = await Api.GetReceiptLinesAsync(Kind, Section);
        if (result.Success && result.Value is { IsError: false, Item: { } group })
        {
            _group = group;
            Reset(Json(group.items ?? new()));
        }
        else _loadError = result.Value?.Message ?? result.Error ?? "Couldn't load the receipt lines.";
        _loading = false;
    }

    private static string Json(List<ReceiptLine_Api> lines) => JsonSerializer.Serialize(lines);

    /// <summary>Works on a copy, so the saved snapshot stays what the till holds.</summary>
    private void Reset(string saved)
    {
        _saved = saved;
        _lines = JsonSerializer.Deserialize<List<ReceiptLine_Api>>(saved) ?? new();
        _focus = null;
    }

    private void Revert() => Reset(_saved);

    private void AddLine()
    {
        _lines.Add(new ReceiptLine_Api { line_text = "", line_visible = true });
        _focus = _lines.Count - 1;
    }

    private void Move(int index, int by)
    {
        var to = index + by;
        if (to < 0 || to >= _lines.Count) return;
        (_lines[index], _lines[to]) = (_lines[to], _lines[index]);
        _focus = to;
    }

    private void Remove(int index)
    {
        _lines.RemoveAt(index);
        _focus = null;
    }

    /// <summary>Kept for Paste on any section or site, as the paste dialog reads it back.</summary>
    private void Copy()
    {
        Storage.SetCacheString(ReceiptLinesTransfer.CopiedKey,
            ReceiptLinesTransfer.ToJson(_lines, CompanyName, Kind, Section, DateTime.Now));
        Snackbar.Add($"Copied {_lines.Count} {(_lines.Count == 1 ? "line" : "lines")}. Paste them into any receipt section.", Severity.Info);
    }

    private async Task PasteAsync()
    {
        var pasted = await ReceiptLinesPasteDialog.OpenAsync(Dialogs, Kind, Section, _lines,
            _focus is { } f ? f + 1 : _lines.Count, CompanyName, _group?.placeholders);
        if (pasted is null) return;
        _lines.InsertRange(Math.Clamp(pasted.Index, 0, _lines.Count), pasted.Lines);
    }

    private async Task SaveAsync()
    {
        _busy = true;
        _saveError = null;
        try
        {
            var result = await Api.UpdateReceiptLinesAsync(Kind, Section, _lines);
            if (result.Success && result.Value is { IsError: false } saved)
            {
                // The till's answer is what it now holds; without one, what was sent.
                if (saved.Item is { } group) _group = group;
                Reset(Json(saved.Item?.items ?? _lines));
                Snackbar.Add("Receipt lines saved.", Severity.Success);
            }
            else _saveError = result.Value?.Message ?? result.Error ?? "Couldn't save the receipt lines.";
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>"12 of 42", and why, under a line's text.</summary>
    private static string HintText(ReceiptSlipLayout.LineHint hint) =>
        (hint.IsQr ? "QR code" : $"{hint.Length} of {hint.Columns}" + (hint.Rows > 1 ? $", prints on {hint.Rows} lines" : ""))
        + (hint.Problem is { } p ? " · " + p : "");

    /// <summary>The preview shows visible lines only, so the focused line's place among them.</summary>
    private int? VisibleIndex(int? index) =>
        index is { } i && i < _lines.Count && _lines[i].line_visible ? _lines.Take(i).Count(l => l.line_visible) : null;
}
