/*
 * Lets the user find one item by name or PLU. A search runs at open with the empty text and runs
 * again on Enter or after the on-screen keyboard dialog returns text. Each search asks for up to
 * PageSize items sorted by name. A single match is preselected, and Pick closes the dialog with
 * the chosen id.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Finds one item by name or PLU (the "Item qty" lookup). Closes with the picked item's id.
/// </summary>
public partial class PosItemLookupDialog
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>How many matches one search lists.</summary>
    private const int PageSize = 50;

    private string _search = "";
    private List<Article_Api> _items = [];
    private Guid? _selected;
    private bool _loading;
    private string? _error;

    protected override Task OnInitializedAsync() => SearchAsync();

    private async Task SearchAsync()
    {
        _loading = true;
        _error = null;
        // Trimmed first, so " 42 " counts as the number 42.
        var text = _search.Trim();
        var r = await Api.GetArticlesAsync(new ArticleListRequest_Api
        {
            // A bare number is a PLU; anything else is searched in the names.
            Search = int.TryParse(text, out _) ? null : text,
            Plu = int.TryParse(text, out var plu) ? plu : null,
            SortBy = Article_Api.SortFields.article_name,
            PageIndex = 0,
            PageSize = PageSize,
        });
        _loading = false;
        if (r.Success && r.Value is { IsError: false } page)
        {
            _items = page.Items ?? [];
            // Exactly one match is preselected; any other count clears the choice.
            _selected = _items.Count == 1 ? _items[0].article_id : null;
        }
        else
        {
            _items = [];
            _selected = null;
            // A failure empties the list and clears the choice. It shows the API's message, or
            // else a friendly text built from the transport error and status.
            _error = r.Value?.Message ?? ApiErrorText.Friendly(r.Error, httpStatus: r.HttpStatus);
        }
    }

    private Task OnKey(KeyboardEventArgs e) =>
        e.Key is "Enter" or "NumpadEnter" ? SearchAsync() : Task.CompletedTask;

    private async Task OpenKeyboard()
    {
        var result = await (await DialogService.ShowAsync<PosTagDialog>("Item qty", new DialogParameters<PosTagDialog>
        {
            { x => x.Title, "Item qty" },
            { x => x.Label, "Item name or PLU:" },
            { x => x.Current, _search },
            { x => x.Hint, null },
        }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
        // Only a result that was not cancelled and is a string replaces the search; anything else
        // leaves it unchanged.
        if (result is { Canceled: false, Data: string text })
        {
            _search = text;
            await SearchAsync();
        }
    }

    private void Pick(Guid? id)
    {
        // A null id is ignored, so the dialog stays open.
        if (id is { } chosen) MudDialog.Close(DialogResult.Ok(chosen));
    }
}
