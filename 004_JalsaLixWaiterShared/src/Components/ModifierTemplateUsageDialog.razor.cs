using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Where a modifier template is used: the items that carry it and the menu buttons that set it,
/// one tab each. A tap on a row closes with a <see cref="UsageNav"/> naming the editor to open and
/// the tab the user was on, so the list page can come back to the same place.
/// </summary>
public partial class ModifierTemplateUsageDialog : ComponentBase
{
    /// <summary>The editor to open and the tab to reopen the dialog on when coming back.</summary>
    public sealed record UsageNav(string Route, int Tab);

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    [Parameter] public Guid TemplateId { get; set; }
    [Parameter] public string? TemplateName { get; set; }
    /// <summary>0 items, 1 menu buttons.</summary>
    [Parameter] public int InitialTab { get; set; }

    private ModifierTemplateUsageResponse_Api? _usage;
    private int _tab;
    private bool _loading;
    private string? _error;

    protected override Task OnInitializedAsync()
    {
        _tab = InitialTab is 0 or 1 ? InitialTab : 0;
        return LoadAsync();
    }

    private async Task LoadAsync()
    {
        _loading = true;
        _error = null;
        var result = await Api.GetModifierTemplateUsageAsync(TemplateId);
        if (result.Success && result.Value is { IsError: false } usage) _usage = usage;
        else _error = result.Value?.Message ?? result.Error ?? $"Couldn't load where {TemplateName ?? "the template"} is used.";
        _loading = false;
    }

    private void Go(string route) => MudDialog.Close(DialogResult.Ok(new UsageNav(route, _tab)));

    /// <summary>The server cuts each list at its row cap; says so when it did.</summary>
    private static RenderFragment CapNote(int shown, int total) => b =>
    {
        if (shown >= total) return;
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.caption);
        b.AddComponentParameter(2, "Class", "pa-2");
        b.AddComponentParameter(3, "ChildContent", (RenderFragment)(t => t.AddContent(4, $"Showing the first {shown} of {total}.")));
        b.CloseComponent();
    };
}
