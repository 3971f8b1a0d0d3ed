/*
 * A MudBlazor dialog that shows one audit log entry and the child rows the server holds for it. On
 * init it checks the row's Id. With no usable Id it sets an error without calling the server.
 * Otherwise it fetches the children and stores either them or an error, then ends the loading
 * state. RawLines turns the entry into label/value pairs, giving null where data is absent.
 * OpenOrderAsync opens a ReceiptDialog on top of this one.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>The log's details: its labelled fields, the detail rows the server sends for it, and a jump to the
/// receipt it is about. A plain log with no details just says so.</summary>
public partial class AuditLogDialog : ComponentBase
{
    private const string ReceiptIcon = "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>";

    /// <summary>
    /// Starts true and is cleared on every path through OnInitializedAsync.
    /// </summary>
    private bool _loading = true;
    private string? _error;
    private List<SecLogChild_Api> _children = [];

    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter, EditorRequired] public AuditSumDto Row { get; set; } = null!;

    /// <summary>The log's labelled rows, in reading order.</summary>
    internal static IEnumerable<(string label, string value)> RawLines(AuditSumDto r)
    {
        yield return ("Created", r.Created.DateTime.ToString("G"));
        yield return ("Function", r.Function);
        yield return ("Type", r.TypeDisplay);
        yield return ("Part A", r.InfoA);
        yield return ("Part B", r.InfoB);
        yield return ("Part T", r.InfoT);
        yield return ("Employee", r.User);
        yield return ("Allowed By", r.ExeUser);
        yield return ("Comment", r.Comment);
        // Gives a value only when CrNr is set, so 3 becomes "POS #3"; otherwise null.
        yield return ("POS", r.CrNr is { } n ? $"POS #{n}" : null);
        yield return ("Table", r.DeskName);
        yield return ("Item", r.Article);
        // A blank or whitespace receipt gives null rather than a bare "#".
        yield return ("Order", string.IsNullOrWhiteSpace(r.Receipt) ? null : "#" + r.Receipt);
    }

    protected override async Task OnInitializedAsync()
    {
        // A null Row, a null Id or Guid.Empty all skip the server call.
        if (Row?.Id is not { } id || id == Guid.Empty)
        {
            _error = "This site's POS doesn't send the log's details yet.";
            _loading = false;
            return;
        }

        var r = await Api.GetSecLogChildrenAsync(id);
        // Needs transport success and a payload not flagged as an error. The message falls back
        // from the payload's message to the transport error to fixed text.
        if (r.Success && r.Value is { IsError: false } p)
            _children = p.items ?? [];
        else
            _error = r.Value?.Message ?? r.Error ?? "Couldn't load the details.";

        _loading = false;
    }

    /// <summary>Open the receipt the log is about.</summary>
    private async Task OpenOrderAsync()
    {
        // Without a receipt id, no dialog opens.
        if (Row.ReceiptId is not { } id || id == Guid.Empty)
            return;
        var p = new DialogParameters<ReceiptDialog>
        {
            { x => x.ReceiptId, id },
            { x => x.ReceiptNumber, Row.Receipt }
        };
        await Dialog.ShowAsync<ReceiptDialog>(
            "Order #" + Row.Receipt, p,
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
    }
}
