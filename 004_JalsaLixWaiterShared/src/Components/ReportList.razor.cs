using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A report list as cards, loaded a page at a time through <see cref="Loader"/>
/// (page index, page size, sort) with "Load more" while full pages come back. It sorts either on
/// the service (<see cref="SortOptions"/>: the sort is sent with every page and a change reloads
/// from the first) or in the browser over the rows loaded (<see cref="ClientSortOptions"/>).
/// </summary>
public partial class ReportList<TItem> : ComponentBase
{
    [Parameter, EditorRequired] public Func<int, int, string, Task<ApiResult<List<TItem>>>> Loader { get; set; } = default!;
    [Parameter, EditorRequired] public RenderFragment<TItem> Row { get; set; } = default!;
    [Parameter] public string EmptyText { get; set; } = "Nothing to show.";
    [Parameter] public int PageSize { get; set; } = 50;

    /// <summary>Sorts the service offers: the wire field and its name.</summary>
    [Parameter] public IReadOnlyList<ReportSortOption>? SortOptions { get; set; }
    [Parameter] public string? DefaultSortField { get; set; }
    [Parameter] public bool DefaultDescending { get; set; }

    /// <summary>Sorts done here over the rows loaded; the first page is asked for unsorted.</summary>
    [Parameter] public IReadOnlyList<ClientSortOption<TItem>>? ClientSortOptions { get; set; }
    [Parameter] public int DefaultClientSortIndex { get; set; }

    private readonly List<TItem> _items = [];
    private int _page;
    private bool _loading;
    private bool _more;
    private string? _error;
    private string? _sortField;
    private int _clientSort;
    private bool _desc;

    private bool ClientSorted => ClientSortOptions is { Count: > 0 };

    /// <summary>The wire sort: a field name, "_DESC" appended for the other way round.</summary>
    private string Sort => ClientSorted || string.IsNullOrEmpty(_sortField) ? "" : _desc ? _sortField + "_DESC" : _sortField;

    private IEnumerable<TItem> Shown
    {
        get
        {
            if (!ClientSorted || _clientSort < 0 || _clientSort >= ClientSortOptions!.Count) return _items;
            var key = ClientSortOptions[_clientSort].Selector;
            return _desc ? _items.OrderByDescending(key) : _items.OrderBy(key);
        }
    }

    protected override Task OnInitializedAsync()
    {
        _sortField = DefaultSortField ?? SortOptions?.FirstOrDefault()?.Field;
        _clientSort = DefaultClientSortIndex;
        _desc = DefaultDescending;
        return ReloadAsync();
    }

    /// <summary>Drops the rows loaded and loads the first page again.</summary>
    public async Task ReloadAsync()
    {
        _items.Clear();
        _page = 0;
        _more = false;
        await LoadPageAsync();
    }

    private async Task LoadPageAsync()
    {
        _loading = true;
        _error = null;
        StateHasChanged();
        try
        {
            var r = await Loader(_page, PageSize, Sort);
            if (r.Success && r.Value is { } rows)
            {
                _items.AddRange(rows);
                _more = rows.Count >= PageSize;
                _page++;
            }
            else _error = r.Error ?? "Couldn't load the list.";
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }

    private Task SortFieldChanged(string field)
    {
        _sortField = field;
        return ReloadAsync();
    }

    /// <summary>A server sort reloads; a client sort only reorders what is loaded.</summary>
    private Task FlipAsync()
    {
        _desc = !_desc;
        return ClientSorted ? Task.CompletedTask : ReloadAsync();
    }
}
