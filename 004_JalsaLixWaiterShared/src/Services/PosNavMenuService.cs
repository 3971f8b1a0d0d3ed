using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The function lists of a POS screen's navigation strips: the bottom row and the right-hand
/// column the venue set up for the screen's control mode (<see cref="PosCtrlMode"/>), read through
/// the menus <see cref="PosMenuService"/> holds. A strip the venue has not set up is null.
/// </summary>
public sealed class PosNavMenuService
{
    private readonly PosMenuService _menus;

    public PosNavMenuService(PosMenuService menus) => _menus = menus;

    public async Task<(PosMenuResponse_Api? Bottom, PosMenuResponse_Api? Right)> GetAsync(int ctrlMode, CancellationToken ct = default)
    {
        var bottom = _menus.GetAsync(PosMenuType.NavigationBottom, ctrlMode, null, ct);
        var right = _menus.GetAsync(PosMenuType.NavigationRight, ctrlMode, null, ct);
        return (await bottom is { Success: true, Value: { IsError: false } b } ? b : null,
                await right is { Success: true, Value: { IsError: false } r } ? r : null);
    }
}
