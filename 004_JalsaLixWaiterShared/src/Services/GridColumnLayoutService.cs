using System.Text.Json;
using System.Text.Json.Serialization;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

// Stores the column layout of each grid per user in the app storage.
public sealed class GridColumnLayoutService
{
    private const string KeyPrefix = "waiter.grid.columns.";
    private readonly IAppStorage _storage;
    private readonly WaiterSession _session;

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public GridColumnLayoutService(IAppStorage storage, WaiterSession session)
    {
        _storage = storage;
        _session = session;
    }

    string Key(string gridId) => KeyPrefix + (_session.Current?.Id.ToString() ?? "default") + "." + gridId;

    public ColumnLayout Load(string gridId)
    {
        var json = _storage.GetString(Key(gridId));
        if (string.IsNullOrWhiteSpace(json)) return new ColumnLayout();
        try { return JsonSerializer.Deserialize<ColumnLayout>(json, JsonOptions) ?? new ColumnLayout(); }
        catch { return new ColumnLayout(); }
    }

    public void Save(string gridId, ColumnLayout layout)
        => _storage.SetString(Key(gridId), JsonSerializer.Serialize(layout, JsonOptions));

    public void Reset(string gridId) => _storage.SetString(Key(gridId), null);
}
