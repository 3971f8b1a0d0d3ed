/*
 * Shows a snackbar for each new remote authorization request that stays until the user dismisses
 * it. The snackbar is removed once its request leaves the monitor's pending list. _shown holds the
 * ids of requests that got a snackbar, and Key gives each one a stable snackbar key so it can be
 * removed later. Both event handlers do their work through InvokeAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Pages;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class RemoteAuthNotifier : ComponentBase, IDisposable
{
	/// <summary>
	/// Ids that have a snackbar, so only those are checked for removal.
	/// </summary>
	private readonly HashSet<Guid> _shown = new HashSet<Guid>();

	[Inject]
	private RemoteAuthMonitor AuthMonitor { get; set; }

	[Inject]
	private NavigationManager Nav { get; set; }

	[Inject]
	private ISnackbar Snackbar { get; set; }

	protected override void OnInitialized()
	{
		AuthMonitor.NewRequest += OnNewRequest;
		AuthMonitor.Changed += OnPendingChanged;
	}

	private void OnNewRequest(AuthRequestDto_Api req)
	{
		// No snackbar while the authorize page is open, and the id is not tracked.
		if (Nav.Uri.Contains("/authorize", StringComparison.OrdinalIgnoreCase))
			return;
		InvokeAsync(delegate
		{
			_shown.Add(req.Id);
			Snackbar.Add(req.RequestedByName + " requests authorization: " + req.ActionDescr, Severity.Warning, delegate (SnackbarOptions options)
			{
				// The snackbar stays until clicked or closed; duplicates are allowed because each
				// request has its own key.
				options.RequireInteraction = true;
				options.ShowCloseIcon = true;
				options.DuplicatesBehavior = SnackbarDuplicatesBehavior.Allow;
				options.Action = "Review";
				options.ActionColor = Color.Primary;
				options.OnClick = (Snackbar _) =>
				{
					Nav.NavigateTo("authorize");
					return Task.CompletedTask;
				};
			}, Key(req.Id));
		});
	}

	private void OnPendingChanged()
	{
		InvokeAsync(delegate
		{
			// Takes a set of the pending ids; ToList copies the stale ids so _shown can be changed
			// inside the loop.
			HashSet<Guid> pending = AuthMonitor.Pending.Select((AuthRequestDto_Api p) => p.Id).ToHashSet();
			foreach (Guid staleId in _shown.Where((Guid id) => !pending.Contains(id)).ToList())
			{
				Snackbar.RemoveByKey(Key(staleId));
				_shown.Remove(staleId);
			}
		});
	}

	private static string Key(Guid id)
	{
		// Format "N" gives 32 hex digits with no hyphens, so both add and remove use the same key
		// for one request.
		return $"authreq-{id:N}";
	}

	public void Dispose()
	{
		AuthMonitor.NewRequest -= OnNewRequest;
		AuthMonitor.Changed -= OnPendingChanged;
	}
}
