using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One back office page as the menus show it: its default title, the route it opens, the
/// MudBlazor icon and theme colour of its button, and the capability that opens it.
/// </summary>
public sealed record BackOfficeLink(string Title, string Route, string Icon, Color Color, BackOfficeCap Cap);
