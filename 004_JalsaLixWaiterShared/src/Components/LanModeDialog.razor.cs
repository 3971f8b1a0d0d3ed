using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The connection of the selected site: the address it is reached at and whether that is the
/// venue's own network. "Look on this network" asks the service for its local addresses (and the
/// device's own service search), keeps those that answer, and switches the site to the one picked.
/// </summary>
public partial class LanModeDialog
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private SiteStore Sites { get; set; } = default!;
    [Inject] private LanConnectionService Lan { get; set; } = default!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>How long one local address gets to answer its hello.</summary>
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(2);

    private Site? _site;
    private List<FoundService> _found = [];
    private bool _searching;
    private string? _note;

    private bool Local => _site is not null && Lan.IsLocal(_site.Id);

    protected override void OnInitialized() => _site = Sites.GetSelected();

    private async Task SearchAsync()
    {
        _searching = true;
        _note = null;
        _found = [];
        var candidates = new List<string>();
        // The service knows its own machine's addresses; each is tried as it would be reached.
        var info = await Api.GetLanInfoAsync();
        if (info is { Success: true, Value: { IsError: false } lan })
        {
            var path = "/" + (lan.api_path ?? "").Trim('/');
            foreach (var ip in lan.host_ips ?? [])
                candidates.Add($"http://{(ip.Contains(':') ? "[" + ip + "]" : ip)}:{lan.api_port}{path.TrimEnd('/')}");
        }
        var answered = await Task.WhenAll(candidates.Distinct().Select(async at =>
            await Api.GetHelloAtAsync(at, default, ProbeTimeout) is { } hello ? FoundService.From(at, hello) : null));
        _found = answered.OfType<FoundService>().ToList();
        _searching = false;
        if (info is not { Success: true, Value.IsError: false })
            _note = info.Value?.Message ?? ApiErrorText.Friendly(info.Error, httpStatus: info.HttpStatus);
        else if (_found.Count == 0)
            _note = "The site's service did not answer on this network. The device may be on another network, or the service's computer blocks the connection.";
    }

    private void Use(FoundService f)
    {
        if (_site is null) return;
        var moved = new Site { Id = _site.Id, Name = _site.Name, Groups = _site.Groups, ReportsBaseUrl = f.BaseUrl };
        Sites.Import([moved]);
        Sites.Apply(moved, Api);
        MudDialog.Close(DialogResult.Ok(f.BaseUrl));
    }
}
