using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Back Office > POS Terminals: the venue's tills, tablets and kitchen screens. A row opens its
/// edit dialog (number, note, printing area, switched on or off); its buttons pair a device to it
/// (<see cref="PairDeviceDialog"/>) or unpair it, set its printer (<see cref="TerminalDevConfEditDialog"/>) or
/// show its licence (<see cref="TerminalLicenseDialog"/>). Pair a device at the top lets the
/// dialog pick or make the terminal. Switched-off terminals are listed too, so they can be
/// switched on again.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/terminals")]
public class Terminals : ComponentBase
{
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    private string? _search;
    private int _pageSize = 20;
    private GridSort _sort = new(Terminal_Api.SortFields.terminal_nr, Desc: false);
    private ColumnLayout _layout = new();
    private List<EntityColumn<Terminal_Api>> _allColumns = new();
    private List<EntityColumn<Terminal_Api>> _visibleColumns = new();
    private bool _loading;
    private bool _needsLogin;
    private string? _error;
    private PagedResult_Api<Terminal_Api>? _result;
    private const string GridId = "terminals";

    // Terminal type: 0 = POS, 10 = KDS, 30 = tablet; these are the ones a device pairs as.
    private const int PosType = 0;
    private const int KdsType = 10;
    private const int TabletType = 30;

    private bool CanEdit => Session.CanWrite && Session.CanAccessPosTerminals;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "POS Terminals")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.Terminals());
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.h6);
        builder.AddComponentParameter(14, "Class", "flex-grow-1");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(16, "POS Terminals")));
        builder.CloseComponent();
        if (!_needsLogin && CanEdit)
        {
            builder.OpenComponent<MudButton>(17);
            builder.AddComponentParameter(18, "Variant", Variant.Outlined);
            builder.AddComponentParameter(19, "Color", Color.Primary);
            builder.AddComponentParameter(20, "Size", Size.Small);
            builder.AddComponentParameter(21, "StartIcon", Icons.Material.Filled.QrCode);
            builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPair(null)));
            builder.AddComponentParameter(23, "Disabled", _loading);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(b => b.AddContent(25, "Pair a device")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(26);
            builder.AddComponentParameter(27, "Variant", Variant.Filled);
            builder.AddComponentParameter(28, "Color", Color.Primary);
            builder.AddComponentParameter(29, "Size", Size.Small);
            builder.AddComponentParameter(30, "StartIcon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            builder.AddComponentParameter(32, "Disabled", _loading);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(b => b.AddContent(34, "New")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (!_needsLogin && Session.CanAccessPosTerminals)
        {
            builder.OpenComponent<MudPaper>(35);
            builder.AddComponentParameter(36, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(37, "Elevation", 1);
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(39, "div");
                b.AddAttribute(40, "class", "d-flex flex-wrap align-end");
                b.AddAttribute(41, "style", "gap:12px;");

                b.OpenComponent<MudTextField<string>>(42);
                b.AddComponentParameter(43, "Label", "Search");
                b.AddComponentParameter(44, "Margin", Margin.Dense);
                b.AddComponentParameter(45, "Class", "flex-grow-1");
                b.AddComponentParameter(46, "Style", "min-width:160px;");
                b.AddComponentParameter(47, "Value", _search);
                b.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
                b.CloseComponent();

                b.OpenComponent<MudButton>(49);
                b.AddComponentParameter(50, "Variant", Variant.Filled);
                b.AddComponentParameter(51, "Color", Color.Primary);
                b.AddComponentParameter(52, "StartIcon", Icons.Material.Filled.Search);
                b.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
                b.AddComponentParameter(54, "Disabled", _loading);
                b.AddAttribute(55, "ChildContent", (RenderFragment)(c => c.AddContent(56, "Search")));
                b.CloseComponent();

                b.OpenComponent<ColumnPickerButton<Terminal_Api>>(57);
                b.AddComponentParameter(58, "Columns", _allColumns);
                b.AddComponentParameter(59, "Layout", _layout);
                b.AddComponentParameter(60, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
                b.CloseComponent();

                b.CloseElement();
            }));
            builder.CloseComponent();
        }

        if (_loading)
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(63);
            builder.AddComponentParameter(64, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(65);
            builder.AddComponentParameter(66, "Class", "mt-2");
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(b => b.AddContent(68, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(69);
            builder.AddComponentParameter(70, "Error", _error);
            builder.AddComponentParameter(71, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(72);
            builder.AddComponentParameter(73, "Severity", Severity.Info);
            builder.AddComponentParameter(74, "Variant", Variant.Outlined);
            builder.AddComponentParameter(75, "Class", "mb-3");
            builder.AddAttribute(76, "ChildContent", (RenderFragment)(b => b.AddContent(77, "Sign in to load this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(78);
            builder.AddComponentParameter(79, "Variant", Variant.Filled);
            builder.AddComponentParameter(80, "Color", Color.Primary);
            builder.AddComponentParameter(81, "StartIcon", Icons.Material.Filled.Login);
            builder.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(83, "ChildContent", (RenderFragment)(b => b.AddContent(84, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessPosTerminals)
        {
            builder.OpenComponent<MudAlert>(85);
            builder.AddComponentParameter(86, "Severity", Severity.Warning);
            builder.AddComponentParameter(87, "Variant", Variant.Outlined);
            builder.AddAttribute(88, "ChildContent", (RenderFragment)(b => b.AddContent(89, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result is not null)
        {
            var result = _result;
            if (result.Items is null || result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(90);
                builder.AddComponentParameter(91, "Severity", Severity.Info);
                builder.AddComponentParameter(92, "Variant", Variant.Outlined);
                builder.AddAttribute(93, "ChildContent", (RenderFragment)(b => b.AddContent(94, "No terminals found.")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(95);
                builder.AddComponentParameter(96, "Typo", Typo.subtitle2);
                builder.AddComponentParameter(97, "Class", "mb-2");
                builder.AddAttribute(98, "ChildContent", (RenderFragment)(b =>
                {
                    b.AddContent(99, result.TotalCount);
                    b.AddContent(100, result.TotalCount == 1 ? " terminal" : " terminals");
                }));
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(101);
                builder.AddComponentParameter(102, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(103, "PageSize", _pageSize);
                builder.AddComponentParameter(104, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(105, "Disabled", _loading);
                builder.AddComponentParameter(106, "ShowPageSize", true);
                builder.AddComponentParameter(107, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.AddComponentParameter(108, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                builder.CloseComponent();

                builder.OpenComponent<EntityGrid<Terminal_Api>>(109);
                builder.AddComponentParameter(110, "Items", result.Items);
                builder.AddComponentParameter(111, "Columns", _visibleColumns);
                builder.AddComponentParameter(112, "Sort", _sort);
                builder.AddComponentParameter(113, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                builder.AddComponentParameter(114, "RowClick", EventCallback.Factory.Create<Terminal_Api>(this, OpenEdit));
                builder.AddComponentParameter(115, "RowClickEnabled", CanEdit);
                builder.AddComponentParameter(116, "RowActions", _rowActions);
                builder.AddComponentParameter(117, "ShowRowActions", CanEdit);
                builder.AddComponentParameter(118, "Virtualize", true);
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(119);
                builder.AddComponentParameter(120, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(121, "PageSize", _pageSize);
                builder.AddComponentParameter(122, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(123, "Disabled", _loading);
                builder.AddComponentParameter(124, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    private static List<EntityColumn<Terminal_Api>> AllColumns() =>
    [
        EntityColumn<Terminal_Api>.Int("nr", "No.", t => t.terminal_nr, sortField: Terminal_Api.SortFields.terminal_nr),
        EntityColumn<Terminal_Api>.Text("type", "Type", t => t.terminal_type_name),
        EntityColumn<Terminal_Api>.Custom("descr", "Description", t => b =>
            b.AddContent(0, string.IsNullOrWhiteSpace(t.terminal_descr) ? "—" : t.terminal_descr)),
        EntityColumn<Terminal_Api>.Bool("active", "On", t => t.terminal_is_active),
        EntityColumn<Terminal_Api>.Bool("paired", "Paired", t => t.terminal_till_paired),
        EntityColumn<Terminal_Api>.Text("host", "Device", t => t.terminal_hostname),
        EntityColumn<Terminal_Api>.Text("seen", "Last active", t => t.terminal_last_login.Fmt()),
        EntityColumn<Terminal_Api>.Text("licence", "Licence", t => t.terminal_licence_text, defaultVisible: false),
    ];

    /// <summary>What a row's pairing button says, as the pairing texts name it.</summary>
    private static string PairLabel(int type) => type switch
    {
        PosType => "Pair a till",
        KdsType => "Pair a kitchen screen",
        _ => "Pair a tablet",
    };

    /// <summary>
    /// A till's, kitchen screen's or tablet's row pairs its device (an order screen pairs as none
    /// of them), a paired one can be unpaired; then printer, licence, edit and delete.
    /// </summary>
    private RenderFragment<Terminal_Api> _rowActions => t => b =>
    {
        if (t.terminal_type is PosType or KdsType or TabletType)
        {
            b.OpenComponent<MudButton>(0);
            b.AddComponentParameter(1, "Size", Size.Small);
            b.AddComponentParameter(2, "Variant", Variant.Text);
            b.AddComponentParameter(3, "Color", Color.Primary);
            b.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPair(t)));
            b.AddComponentParameter(5, "Disabled", _loading);
            b.AddAttribute(6, "ChildContent", (RenderFragment)(c => c.AddContent(7, PairLabel(t.terminal_type))));
            b.CloseComponent();
        }

        // The texts of a till or tablet whose pairing went wrong send the manager here to unpair it.
        if (t.terminal_till_paired)
        {
            b.OpenComponent<MudIconButton>(8);
            b.AddComponentParameter(9, "Icon", Icons.Material.Filled.LinkOff);
            b.AddComponentParameter(10, "Size", Size.Small);
            b.AddComponentParameter(11, "aria-label", "Unpair");
            b.AddComponentParameter(12, "title", "Unpair");
            b.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Unpair(t)));
            b.AddComponentParameter(14, "Disabled", _loading);
            b.CloseComponent();
        }

        // A tablet prints at a till's printing area; the others have a printer of their own.
        if (t.terminal_type != TabletType)
        {
            b.OpenComponent<MudIconButton>(15);
            b.AddComponentParameter(16, "Icon", Icons.Material.Filled.Print);
            b.AddComponentParameter(17, "Size", Size.Small);
            b.AddComponentParameter(18, "aria-label", "Device settings");
            b.AddComponentParameter(19, "title", "Device settings");
            b.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDevices(t.terminal_id, t.terminal_nr)));
            b.AddComponentParameter(21, "Disabled", _loading);
            b.CloseComponent();
        }

        b.OpenComponent<MudIconButton>(22);
        b.AddComponentParameter(23, "Icon", Icons.Material.Filled.VpnKey);
        b.AddComponentParameter(24, "Size", Size.Small);
        b.AddComponentParameter(25, "aria-label", "Licence");
        b.AddComponentParameter(26, "title", "Licence");
        b.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenLicence(t)));
        b.AddComponentParameter(28, "Disabled", _loading);
        b.CloseComponent();

        b.OpenComponent<MudIconButton>(29);
        b.AddComponentParameter(30, "Icon", Icons.Material.Filled.Edit);
        b.AddComponentParameter(31, "Size", Size.Small);
        b.AddComponentParameter(32, "Color", Color.Primary);
        b.AddComponentParameter(33, "aria-label", "Edit");
        b.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(t)));
        b.AddComponentParameter(35, "Disabled", _loading);
        b.CloseComponent();

        b.OpenComponent<MudIconButton>(36);
        b.AddComponentParameter(37, "Icon", Icons.Material.Filled.Delete);
        b.AddComponentParameter(38, "Size", Size.Small);
        b.AddComponentParameter(39, "Color", Color.Error);
        b.AddComponentParameter(40, "aria-label", "Delete");
        b.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(t)));
        b.AddComponentParameter(42, "Disabled", _loading);
        b.CloseComponent();
    };

    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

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
        _loading = true;
        _error = null;
        StateHasChanged();

        var r = await Api.GetTerminalsAsync(new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
            IncludeInactive = true,
        });
        if (r.Success && r.Value is not null) _result = r.Value;
        else _error = r.Error ?? "Couldn't load the terminals.";

        _loading = false;
        StateHasChanged();
    }

    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync(0);
    }

    private async Task OpenCreate()
    {
        // The number after the highest one listed, as the pairing dialog numbers a new terminal.
        var fresh = new Terminal_Api
        {
            terminal_nr = PairDeviceDialog.NextNumber(_result?.Items ?? [], PairDeviceDialog.DeviceRole.Till),
            terminal_is_active = true,
        };
        var parameters = new DialogParameters<TerminalEditDialog> { { x => x.Terminal, fresh } };
        var dialog = await Dialog.ShowAsync<TerminalEditDialog>("New terminal", parameters, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Terminal created.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task OpenEdit(Terminal_Api t)
    {
        var parameters = new DialogParameters<TerminalEditDialog> { { x => x.Terminal, t } };
        var dialog = await Dialog.ShowAsync<TerminalEditDialog>("Edit terminal", parameters, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Terminal saved.", Severity.Success);
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Pair a device to <paramref name="t"/>, or with none let the dialog pick or make the
    /// terminal. Its Devices button goes on to the printer of the terminal the code is for.
    /// </summary>
    private async Task OpenPair(Terminal_Api? t)
    {
        var parameters = new DialogParameters<PairDeviceDialog> { { x => x.Terminal, t } };
        var dialog = await Dialog.ShowAsync<PairDeviceDialog>(t is null ? "Pair a device" : PairLabel(t.terminal_type),
            parameters, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        if (result is null || result.Canceled) return;
        var outcome = result.Data as PairDeviceDialog.Outcome;
        if (outcome?.Created is { } created) Snackbar.Add(created + " added.", Severity.Success);
        await ReloadAsync();
        if (outcome?.OpenDevicesFor is { } crId)
            await OpenDevices(crId, _result?.Items.FirstOrDefault(x => x.terminal_id == crId)?.terminal_nr ?? 0);
    }

    /// <summary>
    /// The terminal's printer in the device editor. The service lists no device slots to this
    /// program, so the editor opens on a new printer that becomes the terminal's printer.
    /// </summary>
    private async Task OpenDevices(Guid crId, int nr)
    {
        var parameters = new DialogParameters<TerminalDevConfEditDialog>
        {
            { x => x.CrId, crId },
            { x => x.SlotKey, "printer" },
            { x => x.SlotLabel, "printer" },
            {
                x => x.DevConf, new TerminalDevConf_Api
                {
                    devconf_type = "till-printer", can_rename = true, has_serial_port = true, has_logo_cmd = true, has_kick_cmd = true,
                    devconf_baudrate = 9600, devconf_databits = 8, devconf_stopbits = 1,
                }
            },
        };
        var dialog = await Dialog.ShowAsync<TerminalDevConfEditDialog>($"Printer — terminal #{nr}", parameters,
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
            Snackbar.Add("Device settings saved.", Severity.Success);
    }

    private async Task OpenLicence(Terminal_Api t)
    {
        var parameters = new DialogParameters<TerminalLicenseDialog>
        {
            { x => x.TerminalId, t.terminal_id },
            { x => x.TerminalNr, t.terminal_nr },
        };
        var dialog = await Dialog.ShowAsync<TerminalLicenseDialog>($"Licence — terminal #{t.terminal_nr}", parameters,
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true });
        await dialog.Result;
        await ReloadAsync();
    }

    /// <summary>Releases the terminal's device: it is signed out and needs a new code.</summary>
    private async Task Unpair(Terminal_Api t)
    {
        var name = $"{t.terminal_type_name} #{t.terminal_nr}";
        var confirm = await Dialog.ShowMessageBoxAsync("Unpair terminal",
            $"Unpair {name}? The device paired with it stops working until it is paired again with a new code.", yesText: "Unpair", cancelText: "Cancel");
        if (confirm != true) return;

        var r = await Api.UnpairTillAtAsync(Api.EffectiveBaseUrl!, Api.BearerToken!, t.terminal_id);
        if (r.Success && r.Value is { IsError: false })
        {
            Snackbar.Add(r.Value.Message ?? "Terminal unpaired.", Severity.Success);
            await ReloadAsync();
        }
        else
        {
            Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't unpair the terminal.", Severity.Error);
        }
    }

    private async Task DeleteItem(Terminal_Api t)
    {
        var name = $"{t.terminal_type_name} #{t.terminal_nr}";
        var confirm = await Dialog.ShowMessageBoxAsync("Delete terminal",
            $"Delete {name}? A device paired with it stops working. This can't be undone.", yesText: "Delete", cancelText: "Cancel");
        if (confirm != true) return;

        var r = await Api.DeleteTerminalAsync(t.terminal_id);
        if (r.Success && r.Value is { IsError: false })
        {
            Snackbar.Add("Terminal deleted.", Severity.Success);
            await ReloadAsync();
        }
        else
        {
            Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't delete the terminal.", Severity.Error);
        }
    }
}
