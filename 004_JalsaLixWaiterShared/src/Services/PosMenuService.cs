using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The POS menus (<see cref="PosMenuType"/>) as this site serves them to the person working: each
/// is loaded once a site, operator and price level, and asked again only with the stamps of the
/// copy held, so an unchanged menu comes back <c>not_modified</c> and the held copy is used.
/// </summary>
public sealed class PosMenuService
{
    private readonly JalsaLixApi _api;
    private readonly Dictionary<string, PosMenuResponse_Api> _held = new();

    public PosMenuService(JalsaLixApi api) => _api = api;

    /// <summary>The menu of <paramref name="menuType"/> for the screen of <paramref name="ctrlMode"/>,
    /// its buttons priced at <paramref name="priceLevelId"/> (the venue's first level when null).</summary>
    public async Task<ApiResult<PosMenuResponse_Api>> GetAsync(int menuType, int ctrlMode, Guid? priceLevelId = null, CancellationToken ct = default)
    {
        var key = $"{_api.EffectiveBaseUrl}|{_api.EffectiveUserId}|{menuType}|{ctrlMode}|{priceLevelId}";
        PosMenuResponse_Api? held;
        lock (_held) _held.TryGetValue(key, out held);
        var r = await _api.GetPosMenuAsync(new PosMenuRequest_Api
        {
            menu_type = menuType,
            ctrlmode = ctrlMode,
            pricelevel_id = priceLevelId,
            prev_menu_modified_unix = held?.menu_modified_unix ?? 0,
            prev_base_modified_unix = held?.base_modified_unix ?? 0,
        }, ct);
        if (r is not { Success: true, Value: { IsError: false } answer }) return r;
        if (answer.not_modified && held is not null) return ApiResult<PosMenuResponse_Api>.Ok(held);
        lock (_held) _held[key] = answer;
        return r;
    }
}
