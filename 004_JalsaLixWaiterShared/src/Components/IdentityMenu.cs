using JalsaLix.Waiter.Shared.Components.Support;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The top bar's "who am I" menu: the account, the site and the POS user this app is signed in as,
/// with the ways out of here — another site, another mode — and, where support is open, Get help
/// and the support inbox.
/// </summary>
public class IdentityMenu : ComponentBase, IDisposable
{
    [Inject] private DirectorySession DirSession { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private SiteStore SiteStore { get; set; } = default!;
    [Inject] private LocalHostMode Local { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Parameter] public string? Class { get; set; }

    /// <summary>On a phone the button shrinks to its icon, leaving the bar room for the site.</summary>
    [Parameter] public bool IconOnPhone { get; set; }

    protected override void OnInitialized()
    {
        Session.OperatorChanged += OnChanged;
        DirSession.AccountChanged += OnAccountChanged;
    }

    private void OnChanged() => _ = InvokeAsync(StateHasChanged);
    private void OnAccountChanged(string? _) => OnChanged();

    // The name on the button: the POS user, else the account, else the local sign-in.
    private string Who =>
        Session.Operator?.Name ?? Session.Current?.Name
        ?? (string.IsNullOrWhiteSpace(DirSession.UserName) ? (Local.IsActive || DirSession.IsLocalMode ? "This venue" : "Signed in") : DirSession.UserName!);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "Class", Class);
        builder.AddComponentParameter(2, "AnchorOrigin", (Origin?)Origin.BottomRight);
        builder.AddComponentParameter(3, "TransformOrigin", Origin.TopRight);
        builder.AddAttribute(4, "ActivatorContent", (RenderFragment<MenuContext>)(menu => activator =>
        {
            activator.OpenComponent<MudButton>(5);
            activator.AddComponentParameter(6, "Variant", Variant.Text);
            activator.AddComponentParameter(7, "Color", Color.Inherit);
            activator.AddComponentParameter(8, "StartIcon", Icons.Material.Filled.AccountCircle);
            activator.AddComponentParameter(9, "Style", "text-transform:none; max-width:30vw; overflow:hidden; white-space:nowrap;");
            // A custom activator opens the menu itself.
            activator.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => menu.ToggleAsync(e)));
            activator.AddAttribute(11, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(12, "span");
                // With IconOnPhone the name hides below the sm breakpoint and only the icon stays.
                b.AddAttribute(13, "class", IconOnPhone ? "d-none d-sm-inline" : null);
                b.AddAttribute(14, "style", "overflow:hidden; text-overflow:ellipsis;");
                b.AddContent(15, Who);
                b.CloseElement();
            }));
            activator.CloseComponent();
        }));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderItems);
        builder.CloseComponent();
    }

    private void RenderItems(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "px-4 py-2");
        b.AddAttribute(2, "style", "max-width:280px;");
        Line(b, 3, Typo.subtitle2, Who);
        if (!string.IsNullOrWhiteSpace(DirSession.UserName) && DirSession.UserName != Who)
            Line(b, 4, Typo.caption, "Account: " + DirSession.UserName);
        if (SiteStore.GetSelected() is { } site)
            Line(b, 5, Typo.caption, "Site: " + site.Name);
        b.CloseElement();
        b.OpenComponent<MudDivider>(6);
        b.CloseComponent();

        // A till or tablet is bound to its site; only an account moves between sites and modes.
        if (!Session.IsTill && !Session.IsTablet)
        {
            if (SiteStore.GetSelected() is { } selected)
                Item(b, 7, Icons.Material.Filled.Apps, "Switch mode", "mode?siteId=" + Uri.EscapeDataString(selected.Id));
            if (!Local.IsActive)
                Item(b, 8, Icons.Material.Filled.Store, "Sites", "sites");
        }

        b.OpenComponent<GetHelp>(9);
        b.AddAttribute(11, "ChildContent", (RenderFragment<string>)(href => h => Item(h, 11, Icons.Material.Filled.SupportAgent, "Get help", href)));
        b.CloseComponent();
        b.OpenComponent<SupportInbox>(12);
        b.AddAttribute(13, "ChildContent", (RenderFragment<int?>)(count => h =>
            Item(h, 14, Icons.Material.Filled.Inbox, count is > 0 ? $"Support inbox ({count} new)" : "Support inbox", "support?view=inbox")));
        b.CloseComponent();
    }

    private static void Line(RenderTreeBuilder b, int sequence, Typo typo, string text)
    {
        b.OpenRegion(sequence);
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", typo);
        b.AddComponentParameter(2, "Style", "overflow:hidden; text-overflow:ellipsis; white-space:nowrap;");
        b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(4, text)));
        b.CloseComponent();
        b.CloseRegion();
    }

    private void Item(RenderTreeBuilder b, int sequence, string icon, string text, string href)
    {
        b.OpenRegion(sequence);
        b.OpenComponent<MudMenuItem>(0);
        b.AddComponentParameter(1, "Icon", icon);
        b.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(href)));
        b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(4, text)));
        b.CloseComponent();
        b.CloseRegion();
    }

    public void Dispose()
    {
        Session.OperatorChanged -= OnChanged;
        DirSession.AccountChanged -= OnAccountChanged;
    }
}
