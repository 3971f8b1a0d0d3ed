/*
 * A number field that looks up one older EOD on the server and passes the match to the parent
 * through Found. The typed number sits in _nr, and Enter or the search icon runs Find. Find either
 * shows a message under the field or clears the field and raises Found. With is a static helper a
 * caller can use to merge that EOD into its own list.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Find an OLDER EOD by its number, past the newest <see cref="PickerCap"/>. This asks the
/// server for the number, rather than paging every EOD to the client, which is unbounded.
/// </summary>
public class EodFind : ComponentBase {
    public const Int32 PickerCap = 100;

    private Int32? _nr;
    /// <summary>
    /// Set while a lookup runs. It disables the field and makes a repeated Enter or click return
    /// early.
    /// </summary>
    private Boolean _busy;
    /// <summary>
    /// Shown as the field's error text. Null means no error, and any edit clears it.
    /// </summary>
    private String? _msg;

    [Parameter] public EventCallback<Eod_Api> Found { get; set; }

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>Add <paramref name="e"/> to the pile, once, keeping it sorted newest first.</summary>
    public static List<Eod_Api> With(List<Eod_Api> list, Eod_Api e) {
        // Duplicates are judged by eod_id, and a duplicate returns the same list unchanged.
        // Otherwise a new sorted list is built, e.g. adding #40 to [#90, #12] gives [#90, #40,
        // #12].
        if (!list.Any(x => x.eod_id == e.eod_id)) {
            return [.. list.Append(e).OrderByDescending(x => x.eod_nr)];
        }

        return list;
    }

    private async Task Find() {
        if (_nr is not { } nr || _busy) {
            return;
        }

        _busy = true;
        try {
            // The search is sent as text and capped at five rows. The next step keeps only an
            // exact eod_nr match, so a match beyond those five reads as not found.
            ApiResult<PagedResult_Api<Eod_Api>> res = await Api.GetEodsAsync(new EntityListRequest_Api {
                Search = nr.ToString(),
                PageSize = 5
            });
            Eod_Api? e = res.Success ? res.Value?.Items?.FirstOrDefault(x => x.eod_nr == nr) : null;

            if (e == null) {
                _msg = res.Success ? $"No EOD #{nr}" : res.Error ?? "Couldn't look it up";
                return;
            }

            _msg = null;
            // Clearing the number before raising Found leaves the field ready for the next lookup.
            _nr = null;
            await Found.InvokeAsync(e);
        }
        finally { _busy = false; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudTextField<Int32?>>(0);
        builder.AddComponentParameter(1, "Value", _nr);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<Int32?>(this, v => {
            _nr = v;
            _msg = null;
        }));
        builder.AddComponentParameter(3, "Label", "Older EOD #");
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Adornment", Adornment.End);
        builder.AddComponentParameter(6, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(7, "AdornmentAriaLabel", "Find the EOD");
        builder.AddComponentParameter(8, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, Find));
        builder.AddComponentParameter(9, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this,
            (KeyboardEventArgs e) => e.Key == "Enter" ? Find() : Task.CompletedTask));
        // Immediate updates _nr on each keystroke, so Enter searches the number just typed.
        builder.AddComponentParameter(10, "Immediate", true);
        builder.AddComponentParameter(11, "Disabled", _busy);
        builder.AddComponentParameter(12, "Error", _msg != null);
        builder.AddComponentParameter(13, "ErrorText", _msg);
        builder.AddComponentParameter(14, "HelperText", "Past the newest 100");
        builder.AddComponentParameter(15, "Class", "eod-find");
        builder.AddComponentParameter(16, "Style", "max-width:150px;");
        builder.AddComponentParameter(17, "InputMode", InputMode.numeric);
        builder.CloseComponent();
    }
}
