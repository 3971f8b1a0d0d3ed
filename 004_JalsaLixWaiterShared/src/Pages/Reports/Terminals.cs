using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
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
public sealed class Terminals : EntityListPage<Terminal_Api>
{
    // Terminal type: 0 = POS, 10 = KDS, 30 = tablet; these are the ones a device pairs as.
    private const int PosType = 0;
    private const int KdsType = 10;
    private const int TabletType = 30;

    protected override string Title => "POS Terminals";
    protected override List<BreadcrumbItem> Trail => Crumbs.Terminals();
    protected override string Noun => "terminal";
    protected override string LoadError => "Couldn't load the terminals.";
    protected override string GridId => "terminals";
    protected override GridSort DefaultSort => new(Terminal_Api.SortFields.terminal_nr, Desc: false);
    protected override bool CanView => Session.CanAccessPosTerminals;
    protected override bool CanEdit => Session.CanWrite && Session.CanAccessPosTerminals;

    protected override Task<ApiResult<PagedResult_Api<Terminal_Api>>> FetchAsync(EntityListRequest_Api request) => Api.GetTerminalsAsync(request);

    protected override List<EntityColumn<Terminal_Api>> AllColumns() =>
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

    protected override void RenderMoreButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.QrCode);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPair(null)));
        builder.AddComponentParameter(6, "Disabled", Loading);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b => b.AddContent(8, "Pair a device")));
        builder.CloseComponent();
    }

    /// <summary>
    /// A till's, kitchen screen's or tablet's row pairs its device (an order screen pairs as none
    /// of them), a paired one can be unpaired; then printer, licence, edit and delete.
    /// </summary>
    protected override void RenderRowActions(RenderTreeBuilder builder, Terminal_Api t)
    {
        if (t.terminal_type is PosType or KdsType or TabletType)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Size", Size.Small);
            builder.AddComponentParameter(2, "Variant", Variant.Text);
            builder.AddComponentParameter(3, "Color", Color.Primary);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPair(t)));
            builder.AddComponentParameter(5, "Disabled", Loading);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(c => c.AddContent(7, PairLabel(t.terminal_type))));
            builder.CloseComponent();
        }

        // The texts of a till or tablet whose pairing went wrong send the manager here to unpair it.
        if (t.terminal_till_paired)
            RowButton(builder, 8, Icons.Material.Filled.LinkOff, Color.Default, "Unpair", () => Unpair(t), "Unpair");

        // A tablet prints at a till's printing area; the others have a printer of their own.
        if (t.terminal_type != TabletType)
            RowButton(builder, 9, Icons.Material.Filled.Print, Color.Default, "Device settings",
                () => OpenDevices(t.terminal_id, t.terminal_nr), "Device settings");

        RowButton(builder, 10, Icons.Material.Filled.VpnKey, Color.Default, "Licence", () => OpenLicence(t), "Licence");
        RowButton(builder, 11, Icons.Material.Filled.Edit, Color.Primary, "Edit", () => OpenEdit(t));
        RowButton(builder, 12, Icons.Material.Filled.Delete, Color.Error, "Delete", () => ConfirmAsync("Delete terminal",
            $"Delete {t.terminal_type_name} #{t.terminal_nr}? A device paired with it stops working. This can't be undone.", "Delete",
            () => Api.DeleteTerminalAsync(t.terminal_id), _ => "Terminal deleted.", "Couldn't delete the terminal."));
    }

    protected override Task OpenCreate()
    {
        // The number after the highest one listed, as the pairing dialog numbers a new terminal.
        var fresh = new Terminal_Api
        {
            terminal_nr = PairDeviceDialog.NextNumber(Rows, PairDeviceDialog.DeviceRole.Till),
            terminal_is_active = true,
        };
        return ShowAsync("New terminal", new DialogParameters<TerminalEditDialog> { { x => x.Terminal, fresh } }, "Terminal created.");
    }

    protected override Task OpenEdit(Terminal_Api t)
        => ShowAsync("Edit terminal", new DialogParameters<TerminalEditDialog> { { x => x.Terminal, t } }, "Terminal saved.");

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
            await OpenDevices(crId, Rows.FirstOrDefault(x => x.terminal_id == crId)?.terminal_nr ?? 0);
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
    private Task Unpair(Terminal_Api t) => ConfirmAsync("Unpair terminal",
        $"Unpair {t.terminal_type_name} #{t.terminal_nr}? The device paired with it stops working until it is paired again with a new code.", "Unpair",
        () => Api.UnpairTillAtAsync(Api.EffectiveBaseUrl!, Api.BearerToken!, t.terminal_id),
        r => r.Message ?? "Terminal unpaired.", "Couldn't unpair the terminal.");
}
