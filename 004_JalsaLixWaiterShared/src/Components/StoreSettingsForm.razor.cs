using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One settings group of the store (or of support) as a form: each setting drawn by its type,
/// the changed ones saved together. Serves both the Store Settings and Support Settings pages.
/// </summary>
public partial class StoreSettingsForm : ComponentBase
{
    /// <summary>The API's group name, e.g. "eod" or "snapscan".</summary>
    [Parameter] public string Group { get; set; } = "";
    /// <summary>A setting's name to mark and scroll to (a search hit).</summary>
    [Parameter] public string? Highlight { get; set; }
    /// <summary>The group's title once it has loaded, for the page head.</summary>
    [Parameter] public EventCallback<string> OnTitleLoaded { get; set; }
    /// <summary>The group once loaded, and whether any of its settings has left its default.</summary>
    [Parameter] public EventCallback<(SettingsGroup_Api Group, bool Detected)> Loaded { get; set; }
    /// <summary>Asks before leaving the page with unsaved changes.</summary>
    [Parameter] public bool GuardLeave { get; set; }
    /// <summary>Which settings to show; all when null.</summary>
    [Parameter] public Func<Setting_Api, bool>? Filter { get; set; }
    /// <summary>Own headings for header rows, by the row's name.</summary>
    [Parameter] public IReadOnlyDictionary<string, string>? HeaderLabels { get; set; }
    /// <summary>Drawn under the form, e.g. an integration's test card.</summary>
    [Parameter] public RenderFragment? Extra { get; set; }

    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private IDialogService Dialogs { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IScrollManager Scroll { get; set; } = null!;

    private SettingsGroup_Api? _group;
    /// <summary>Every key's value as edited, beside the values as the till holds them.</summary>
    private Dictionary<string, string> _values = new(), _stored = new();
    private bool _loading = true, _busy, _asking, _scrolled;
    private string? _loadError, _saveError;

    private List<Setting_Api> Rows => (_group?.items ?? new())
        .Where(s => s.setting_name != null && !s.setting_advanced && (Filter?.Invoke(s) ?? true)).ToList();

    private IEnumerable<string> Changed => _values.Keys.Where(k => _values[k] != _stored.GetValueOrDefault(k, ""));
    private bool IsDirty => Changed.Any();

    protected override Task OnInitializedAsync() => LoadAsync();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Once, when the rows are first on screen.
        if (_scrolled || _group is null || string.IsNullOrEmpty(Highlight) || !Rows.Any(s => Matches(s.setting_name))) return;
        _scrolled = true;
        await Scroll.ScrollIntoViewAsync("#" + RowId(Highlight), ScrollBehavior.Smooth);
    }

    private async Task LoadAsync()
    {
        _loading = true;
        _loadError = null;
        var result = await Api.GetSettingsAsync(Group);
        _loading = false;
        if (result.Success && result.Value is { IsError: false, Item: { } group })
        {
            Take(group);
            if (!string.IsNullOrWhiteSpace(group.settings_group_title)) await OnTitleLoaded.InvokeAsync(group.settings_group_title);
            await Loaded.InvokeAsync((group, group.items?.Any(s => s.setting_is_set) == true));
        }
        else _loadError = result.Value?.Message ?? result.Error ?? "Couldn't load the settings.";
    }

    private void Take(SettingsGroup_Api group)
    {
        _group = group;
        _stored = (group.items ?? new()).Where(s => s.setting_name != null)
            .GroupBy(s => s.setting_name).ToDictionary(g => g.Key, g => g.First().setting_value ?? "");
        _values = new(_stored);
    }

    private void Revert() => _values = new(_stored);

    private async Task SaveAsync()
    {
        _busy = true;
        _saveError = null;
        try
        {
            var items = Changed.Select(k => new SettingAssignment_Api { setting_name = k, setting_value = Get(k) }).ToList();
            var result = await Api.UpdateSettingsAsync(Group, items);
            if (result.Success && result.Value is { IsError: false } saved)
            {
                if (saved.Item is { items: not null } group) Take(group);
                else _stored = new(_values);
                Snackbar.Add("Settings saved.", Severity.Success);
            }
            else _saveError = result.Value?.Message ?? result.Error ?? "Couldn't save the settings.";
        }
        finally
        {
            _busy = false;
        }
    }

    private string Get(string name) => _values.GetValueOrDefault(name, "");
    private void Set(string name, string? value) => _values[name] = value ?? "";
    private bool IsOnValue(string name) => Get(name) == "1";

    /// <summary>
    /// A plain checkbox is its own key as 0/1. One with a toggle key is on while that key holds
    /// its toggle-on value; checkboxes sharing the key are radio buttons.
    /// </summary>
    private bool IsOn(Setting_Api s) => string.IsNullOrEmpty(s.setting_toggle)
        ? IsOnValue(s.setting_name)
        : Get(s.setting_toggle) == (s.setting_toggle_on ?? "1");

    private void SetOn(Setting_Api s, bool on)
    {
        if (string.IsNullOrEmpty(s.setting_toggle)) Set(s.setting_name, on ? "1" : "0");
        else if (on) Set(s.setting_toggle, s.setting_toggle_on ?? "1");
        // A radio button goes off only by choosing another one.
        else if (!s.setting_radio) Set(s.setting_toggle, "");
    }

    /// <summary>A row that waits on another checkbox is off until that one is on.</summary>
    private bool EnabledByOn(Setting_Api s) => string.IsNullOrEmpty(s.setting_enabled_by) || IsOnValue(s.setting_enabled_by);

    private static bool IsHeader(Setting_Api s) => s.setting_type == "header" || s.setting_name.StartsWith("_header_", StringComparison.Ordinal);

    private bool Matches(string name) => !string.IsNullOrEmpty(Highlight) && string.Equals(name, Highlight, StringComparison.OrdinalIgnoreCase);

    private static string RowId(string name) => "setting-" + string.Concat(name.Select(c => char.IsLetterOrDigit(c) ? c : '-')).ToLowerInvariant();

    private static string OptionLabel(Setting_Api s, string? value) =>
        string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(s.setting_blank_label)
            ? s.setting_blank_label
            : s.setting_options?.FirstOrDefault(o => o.value == value)?.label ?? value ?? "";

    private async Task ConfirmLeave(LocationChangingContext context)
    {
        if (!IsDirty) return;
        if (_asking) { context.PreventNavigation(); return; }
        _asking = true;
        try
        {
            var leave = await Dialogs.ShowMessageBoxAsync("Unsaved changes",
                "These settings have changes that aren't saved. Leave without saving?", yesText: "Leave", cancelText: "Stay");
            if (leave != true) context.PreventNavigation();
        }
        finally
        {
            _asking = false;
        }
    }
}
