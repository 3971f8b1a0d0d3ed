using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The API-test panel under an integration's settings: run one of its tests by id, or list the
/// tests the service offers, and show what came back.
/// </summary>
public partial class IntegrationTestCard : ComponentBase
{
    /// <summary>Settings group → the integration's name on the wire.</summary>
    private static readonly Dictionary<string, string> Integrations = new(StringComparer.OrdinalIgnoreCase)
    {
        ["zapper"] = "Zapper",
        ["snapscan"] = "SnapScan",
        ["onescan"] = "OneScan",
        ["loop"] = "Loop",
        ["q2b"] = "Q2B",
        ["smsfactory"] = "SMSFactory",
        ["google"] = "Google",
    };

    /// <summary>Whether a settings group is an integration with tests (the support settings page adds this card under it).</summary>
    public static bool IsIntegration(string group) => Integrations.ContainsKey(group ?? "");

    /// <summary>The settings group, e.g. "snapscan".</summary>
    [Parameter] public string Integration { get; set; } = "";

    [Inject] private JalsaLixApi Api { get; set; } = null!;

    private string? _testId;
    private IntegrationTest_Api? _result;
    private string? _error;
    private bool _busy;

    private string WireName => Integrations.GetValueOrDefault(Integration, Integration);

    private async Task RunAsync(string? integration, string? testId)
    {
        _busy = true;
        _error = null;
        _result = null;
        var result = await Api.RunIntegrationTestAsync(integration, testId);
        if (result.Success && result.Value is { IsError: false, Item: { } item }) _result = item;
        else _error = result.Value?.Message ?? result.Error ?? "Couldn't run the test.";
        _busy = false;
    }
}
