/*
 * Loads the audit-trail toggle list for the selected site, shows each entry as a checkbox, and
 * sends the edited list back when the user saves. OnInitializedAsync fills either _items or
 * _error. The render tree shows one of three states: a spinner, an error alert, or a card holding
 * the checkboxes. Each checkbox writes straight into its item object in _items, so Save submits
 * whatever the user has toggled and then replaces the list with the one the server returns. Edit
 * controls depend on Session.CanWrite.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

// Backoffice customization — audit-trail toggles for the selected site.
[Layout(typeof(JalsaLix.Waiter.Shared.Layout.LoginLayout))]
[Route("/backoffice/audit-trail")]
public class AuditTrailSettings : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, which happens before the fetch finishes, shows the spinner
    /// rather than an empty list.
    /// </summary>
    private bool _loading = true;
    private bool _saving;
    private string? _error;
    private List<AuditTrailItem_Api> _items = new();

    protected override async Task OnInitializedAsync()
    {
        // With no site selected there is nothing to load, so the method returns before clearing
        // _loading and the spinner stays up until navigation takes over.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        var r = await Api.GetAuditTrailAsync();
        // Both the call and the payload must succeed and carry an Item. Otherwise the message
        // falls back from the payload's Message to the transport Error to fixed text.
        if (r.Success && r.Value is { IsError: false, Item: not null }) _items = r.Value.Item.items;
        else _error = r.Value?.Message ?? r.Error ?? "Couldn't load the audit trail.";
        _loading = false;
    }

    private async Task Save()
    {
        // Renders immediately so the button shows "Saving…" and is disabled before the await
        // yields.
        _saving = true; StateHasChanged();
        try
        {
            var r = await Api.UpdateAuditTrailAsync(_items);
            if (r.Success && r.Value is { IsError: false, Item: not null })
            {
                // Adopts the server's returned list so the checkboxes show what was stored. On
                // failure _items keeps the user's edits, so pressing Save again resends them.
                _items = r.Value.Item.items;
                Snackbar.Add("Audit trail saved.", Severity.Success);
            }
            else Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't save.", Severity.Error);
        }
        finally { _saving = false; StateHasChanged(); }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Audit Trail")));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "max-width:760px; margin:0 auto; padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(6);
        builder.AddComponentParameter(7, "Items", Crumbs.StoreSettings());
        builder.CloseComponent();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "d-flex align-center mb-3");
        builder.AddAttribute(11, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(12);
        builder.AddComponentParameter(13, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(15);
        builder.AddComponentParameter(16, "Typo", Typo.h6);
        builder.AddComponentParameter(17, "Class", "flex-grow-1");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(heading => heading.AddContent(19, "Audit Trail")));
        builder.CloseComponent();
        builder.CloseElement();

        // Loading is checked before the error, so the error alert appears only once the fetch has
        // finished.
        if (_loading)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(22);
            builder.AddComponentParameter(23, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(24);
            builder.AddComponentParameter(25, "Class", "mt-2");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(27, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(28);
            builder.AddComponentParameter(29, "Error", _error);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudPaper>(30);
            builder.AddComponentParameter(31, "Class", "pa-4");
            builder.AddComponentParameter(32, "Elevation", 1);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)BuildPaperContent);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildPaperContent(RenderTreeBuilder paper)
    {
        paper.OpenComponent<MudText>(34);
        paper.AddComponentParameter(35, "Typo", Typo.body2);
        paper.AddComponentParameter(36, "Class", "mb-3");
        paper.AddComponentParameter(37, "Style", "opacity:.7;");
        paper.AddAttribute(38, "ChildContent", (RenderFragment)(hint =>
            hint.AddMarkupContent(39, "\n                Choose which POS actions are recorded to the audit trail.\n            ")));
        paper.CloseComponent();

        paper.OpenComponent<MudStack>(41);
        paper.AddComponentParameter(42, "Spacing", 1);
        paper.AddAttribute(43, "ChildContent", (RenderFragment)BuildItemList);
        paper.CloseComponent();
    }

    private void BuildItemList(RenderTreeBuilder list)
    {
        // Every item reuses sequence numbers 44–50 and no key is set, so Blazor matches checkboxes
        // to items by their position between renders.
        foreach (var item in _items)
        {
            list.OpenComponent<MudCheckBox<bool>>(44);
            list.AddComponentParameter(45, "Value", item.audit_enabled);
            list.AddComponentParameter(46, "Label", item.audit_label);
            list.AddComponentParameter(47, "Color", Color.Primary);
            list.AddComponentParameter(48, "Dense", true);
            list.AddComponentParameter(49, "Disabled", !Session.CanWrite);
            // Changes the shared item object in place, and that change is what Save later submits.
            // The next render reads Value back from the same object.
            list.AddComponentParameter(50, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, v => item.audit_enabled = v));
            list.CloseComponent();
        }

        // Only writers get the Save button. Read-only users still see the checkboxes, but they are
        // disabled.
        if (Session.CanWrite)
        {
            list.OpenElement(51, "div");
            list.AddAttribute(52, "class", "d-flex justify-end mt-2");
            list.OpenComponent<MudButton>(53);
            list.AddComponentParameter(54, "Color", Color.Primary);
            list.AddComponentParameter(55, "Variant", Variant.Filled);
            list.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            // Stays disabled while _saving is true, which blocks a second Save from starting
            // during an update that is still in flight.
            list.AddComponentParameter(57, "Disabled", _saving);
            list.AddAttribute(58, "ChildContent", (RenderFragment)(label =>
                label.AddContent(59, _saving ? "Saving…" : "Save changes")));
            list.CloseComponent();
            list.CloseElement();
        }
    }
}
