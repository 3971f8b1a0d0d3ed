/*
 * A notification bell that lists the pending remote authorization requests held by
 * RemoteAuthMonitor. The component subscribes to the monitor's Changed event on init and
 * unsubscribes in Dispose. Each change re-renders it, which reads Pending and PendingCount again.
 * It renders nothing unless the session can authorize. Clicking an item or the footer entry
 * navigates to the authorize page.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Pages;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class RemoteAuthBell : ComponentBase, IDisposable
{
	[Inject]
	private RemoteAuthMonitor AuthMonitor { get; set; }

	[Inject]
	private WaiterSession Session { get; set; }

	[Inject]
	private NavigationManager Nav { get; set; }

	protected override void OnInitialized()
	{
		// This must stay paired with the removal in Dispose; otherwise the monitor holds the
		// component and keeps re-rendering it after disposal.
		AuthMonitor.Changed += OnChanged;
	}

	private void OnChanged()
	{
		// InvokeAsync because the monitor may raise Changed outside the renderer's context.
		InvokeAsync(StateHasChanged);
	}

	public void Dispose()
	{
		AuthMonitor.Changed -= OnChanged;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Hidden for sessions that can't authorize, though the subscription stays active.
		if (!Session.CanAuthorize)
			return;
		builder.OpenComponent<NotificationBell<AuthRequestDto_Api>>(0);
		// The monitor's current list and count are passed on every render.
		builder.AddComponentParameter(1, "Items", AuthMonitor.Pending);
		builder.AddComponentParameter(2, "Count", AuthMonitor.PendingCount);
		builder.AddComponentParameter(3, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\" fill-rule=\"evenodd\"/><g fill-rule=\"evenodd\"><path d=\"M9 17l3-2.94c-.39-.04-.68-.06-1-.06-2.67 0-8 1.34-8 4v2h9l-3-3zm2-5c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4\"/><path d=\"M15.47 20.5L12 17l1.4-1.41 2.07 2.08 5.13-5.17 1.4 1.41z\"/></g>");
		builder.AddComponentParameter(4, "IconColor", Color.Inherit);
		builder.AddComponentParameter(5, "Class", "mx-1");
		builder.AddComponentParameter(6, "Title", "Remote Authorization");
		builder.AddComponentParameter(7, "EmptyText", "No requests waiting.");
		// Every item opens the same page; the clicked request itself is ignored.
		builder.AddComponentParameter(8, "OnItemClick", EventCallback.Factory.Create<AuthRequestDto_Api>(this, _ => Nav.NavigateTo("authorize")));
		// Re-renders when the bell opens so the list shown is current.
		builder.AddComponentParameter(9, "OnOpen", EventCallback.Factory.Create(this, StateHasChanged));
		builder.AddAttribute(10, "ItemTemplate", (RenderFragment<AuthRequestDto_Api>)(request => item =>
		{
			item.OpenElement(11, "div");
			item.AddAttribute(12, "style", "white-space:normal; max-width:340px;");
			item.OpenElement(13, "b");
			item.AddContent(14, request.RequestedByName);
			item.CloseElement();
			item.AddContent(15, " wants to: ");
			item.OpenElement(16, "b");
			item.AddContent(17, request.ActionDescr);
			item.CloseElement();
			item.CloseElement();
			item.OpenComponent<MudText>(19);
			item.AddComponentParameter(20, "Typo", Typo.caption);
			item.AddComponentParameter(21, "Style", "opacity:0.7;");
			item.AddAttribute(22, "ChildContent", (RenderFragment)(text =>
			{
				// The caption reads register name, separator, formatted age and "ago"; for example
				// "Bar 2 · 3m ago" if FormatAge gives "3m".
				text.AddContent(23, request.RegisterName);
				// Added as markup rather than text, so the separator is inserted raw.
				text.AddMarkupContent(24, " · ");
				text.AddContent(25, Authorize.FormatAge(request.AgeSec));
				text.AddContent(26, " ago");
			}));
			item.CloseComponent();
		}));
		builder.AddAttribute(27, "Footer", (RenderFragment)(footer =>
		{
			footer.OpenComponent<MudDivider>(28);
			footer.CloseComponent();
			footer.OpenComponent<MudMenuItem>(30);
			footer.AddComponentParameter(31, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>");
			footer.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("authorize")));
			footer.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, "Open Remote Authorization")));
			footer.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
