using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports
{
    /// <summary>Read-only browse of recent cashups with column choice, filters, sorting and paging.</summary>
    [Route("/backoffice/cashup-history")]
    [Layout(typeof(Layout.LoginLayout))]
    public partial class CashupHistory
    {
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IDialogService Dialog { get; set; } = null!;
        [Inject] private GridColumnLayoutService Layouts { get; set; } = null!;
        [Inject] private WaiterSession Session { get; set; } = null!;
        [Inject] private AppCrumbs Crumbs { get; set; } = null!;
        [Inject] private NavigationManager Nav { get; set; } = null!;
        [Inject] private JalsaLixApi Api { get; set; } = null!;

        // Per-page size. A preference, not a filter.
        private int _pageSize = 50;

        // Status checkboxes; all three ticked matches the server's default.
        private bool _fActive = true, _fCheckedOut = true, _fCounted = true;

        // Pickers for the employee and EOD filters, loaded alongside the grid. The EOD picker holds the newest
        // 100 runs, and EodFind is offered once that many are listed so an older run can still be picked.
        private List<EmployeeLookup_Api> _employees = new();
        private List<Eod_Api> _eods = new();
        private Guid? _userId;
        private Guid? _eodId;

        // Server-side sort; newest cashup first by default.
        private GridSort _sort = new("cashup_nr", true);

        private ColumnLayout _layout = new();
        private List<EntityColumn<Cashup_Api>> _allColumns = new();
        private List<EntityColumn<Cashup_Api>> _visibleColumns = new();

        private bool _loading;
        private bool _needsLogin;
        private string? _error;
        private PagedResult_Api<Cashup_Api>? _result;
        private bool _filtersIgnored;   // server predates the EOD/employee keys — result is unfiltered

        // Every status ticked means no status filter, which is the server's default behaviour.
        private bool AllStatuses => _fActive && _fCheckedOut && _fCounted;

        // True when any status, employee or EOD filter narrows the list.
        private bool FiltersSet => !AllStatuses || _userId.HasValue || _eodId.HasValue;

        private void RebuildColumns()
        {
            _allColumns = AllColumns();
            // Visibility comes from the saved layout, falling back to each column's own default
            // when the layout has no entry for its key.
            _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
        }

        private static string StatusStyle(int status) => status switch
        {
            10 => "color:var(--mud-palette-info-darken); font-weight:600;",     // checked out
            255 => "color:var(--mud-palette-success-darken); font-weight:600;", // counted
            _ => "color:var(--mud-palette-warning-darken); font-weight:600;"    // active
        };

        // Api times come through as unix values; VenueTime turns them into venue-local dates.
        private static DateTime? Dt(ulong u) => VenueTime.FromUnix(u);
        /// <summary>
        /// A missing timestamp stays null instead of being converted.
        /// </summary>
        private static DateTime? Dt(ulong? u) => u.HasValue ? Dt(u.Value) : null;

        protected override async Task OnInitializedAsync()
        {
            // Every API call needs a selected site, so without one the page redirects before
            // loading layouts or data.
            if (!Api.IsSiteSelected)
            {
                Nav.NavigateTo("sites");
                return;
            }

            _layout = Layouts.Load(GridId);
            RebuildColumns();
            // The grid and the pickers load in parallel. Each calls StateHasChanged on its own
            // finish, so the grid can appear before the dropdowns fill.
            await Task.WhenAll(LoadAsync(0), LoadPickersAsync());
        }

        private async Task LoadPickersAsync()
        {
            // Without a token there is nothing to fetch; LoadAsync is what sets the sign-in
            // prompt, so this just stays quiet.
            if (string.IsNullOrEmpty(Api.BearerToken)) return;
            var empTask = Api.GetEmployeesAsync(new() { SortBy = "employee_name", PageSize = 1000 });
            var eodTask = Api.GetEodsAsync(new() { SortBy = "eod_nr", SortDesc = true, PageSize = 100 });
            await Task.WhenAll(empTask, eodTask);

            // A failed picker load leaves the list empty rather than raising an error; the grid
            // itself still loads and reports its own errors.
            if (empTask.Result.Success && empTask.Result.Value?.Items is { } emps) _employees = emps;
            if (eodTask.Result.Success && eodTask.Result.Value?.Items is { } eods) _eods = eods;
            StateHasChanged();
        }

        internal CashupListRequest_Api BuildRequest(int pageIndex)
        {
            // A negative page index is clamped to 0.
            var req = new CashupListRequest_Api
            {
                SortBy = _sort.Field, SortDesc = _sort.Desc,
                PageIndex = pageIndex < 0 ? 0 : pageIndex, PageSize = _pageSize,
                UserId = _userId, EodId = _eodId
            };

            // Only override the native default when something was changed - keeps the request minimal in the
            // common all-three-ticked case where the server default is identical.
            if (!AllStatuses)
            {
                // Statuses is left null when all three are ticked. With none ticked it becomes an
                // empty list, which the server receives as an explicit empty filter rather than
                // its default.
                req.Statuses = new List<int>();
                // 0, 10 and 255 are the same status codes that StatusStyle colours as active,
                // checked out and counted.
                if (_fActive) req.Statuses.Add(0);
                if (_fCheckedOut) req.Statuses.Add(10);
                if (_fCounted) req.Statuses.Add(255);
            }
            return req;
        }

        private int _loadSeq;  // newest request wins — a late reply that lost its race is discarded

        private async Task LoadAsync(int pageIndex)
        {
            if (string.IsNullOrEmpty(Api.BearerToken))
            {
                _needsLogin = true;
                _result = null;
                _error = null;
                return;
            }
            _needsLogin = false;
            var seq = ++_loadSeq;
            _loading = true;
            _error = null;
            StateHasChanged();

            var r = await Api.GetCashupsFilteredAsync(BuildRequest(pageIndex));
            // A reply whose sequence number was overtaken by a later LoadAsync is dropped here,
            // before touching _result, _error or _loading. Without this an older, slower page or
            // filter reply could overwrite the newer one and clear the spinner early.
            if (seq != _loadSeq) return;
            if (r.Success && r.Value is not null)
            {
                _result = r.Value;
                // Only a set filter makes this warning meaningful. The server reports whether it
                // honoured the EOD and employee keys, and anything other than true counts as not
                // applied, so the rows shown are unfiltered.
                _filtersIgnored = FiltersSet && _result.ExtendedFiltersApplied != true;
            }
            else _error = r.Error ?? "Couldn't load cashup history.";
            _loading = false;
            StateHasChanged();
        }

        // A filter change reloads from page 0. The page size is a preference, not a filter, and doesn't take
        // this path.
        private Task SetStatus(ref bool field, bool value) { field = value; return LoadAsync(0); }

        private Task SetUser(Guid? v) { _userId = v; return LoadAsync(0); }
        private Task SetEod(Guid? v) { _eodId = v; return LoadAsync(0); }

        // Back to the resting state: all statuses, no employee or EOD filter.
        private Task ResetAsync()
        { _fActive = _fCheckedOut = _fCounted = true; _userId = null; _eodId = null; return LoadAsync(0); }

        private async Task OpenAsync(Cashup_Api c)
        {
            var p = new DialogParameters<CashupHistoryDialog> { { x => x.Cashup, c }, { x => x.CanWrite, Session.CanWrite } };
            var res = await (await Dialog.ShowAsync<CashupHistoryDialog>($"Cashup #{c.cashup_nr}", p,
                new DialogOptions { CloseButton = true, CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true })).Result;
            // The dialog returns true only when something changed; the list then reloads the same
            // page rather than jumping back to page 0.
            if (res is { Canceled: false, Data: true }) await LoadAsync(_result?.PageIndex ?? 0);
        }

        // Click a sortable header to sort on the SERVER. Reloads from page 0 — a new ordering makes the
        // current page meaningless.
        private Task OnSortChanged(GridSort sort) { _sort = sort; return LoadAsync(0); }
        /// <summary>
        /// The layout is saved under GridId before the columns are rebuilt, so the choice carries
        /// over to the next visit.
        /// </summary>
        private void OnColumnsChanged() { Layouts.Save(GridId, _layout); RebuildColumns(); }

        private Task OnPageSizeChanged(int size) { _pageSize = size; return LoadAsync(0); }

        private const string GridId = "cashup-history";
    }
}
