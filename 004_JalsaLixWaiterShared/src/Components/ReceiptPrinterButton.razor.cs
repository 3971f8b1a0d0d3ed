/*
 * A MudBlazor button that prints a report on the receipt printer and tells the user how it went.
 * It renders only while Offered holds. A click runs PrintAsync, which takes a request from the Run
 * callback and marks the button busy. It then calls Api.PrintReportSlipAsync with a progress
 * callback that updates the button label. The busy state is cleared in finally, and the result
 * then picks a dialog or a success snackbar.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class ReceiptPrinterButton : ComponentBase
{
	public const string Title = "Print report";

	private bool _busy;
	private string _progress;

	[Parameter] public bool Ready { get; set; }

	[Parameter] public Func<CustomReportRequest> Run { get; set; }

	[Parameter] public string ShownDescription { get; set; }

	[Parameter] public bool Disabled { get; set; }

	/// <summary>
	/// All three must hold for the button to render; a session with no Operator hides it even when
	/// Ready is true.
	/// </summary>
	private bool Offered => Ready && (Till.IsTill || Session.IsTablet) && Session.Operator != null;

	/// <summary>
	/// With progress text "2/5" the label reads "Printing… 2/5"; with null or empty progress it
	/// reads just "Printing…".
	/// </summary>
	private string Printing => string.IsNullOrEmpty(_progress) ? "Printing…" : "Printing… " + _progress;

	private async Task PrintAsync()
	{
		// Stops a second request while one is in flight, since a click can land before the
		// disabled render arrives.
		if (_busy)
			return;
		CustomReportRequest request = Run?.Invoke();
		// A missing Run callback or a null request cancels silently, leaving the button idle.
		if (request == null)
			return;
		_busy = true;
		_progress = null;
		// Renders before the await so the button shows as disabled and shows the progress label
		// while the call runs.
		StateHasChanged();
		ApiResult<CustomReportResponse> result;
		try
		{
			ReportJobOptions options = new ReportJobOptions
			{
				OnProgress = delegate (ReportJobProgress p)
				{
					string state = p.State;
					// Only the queued and running states show the job's text; any other state
					// falls back to the plain label.
					_progress = (state == "queued" || state == "running") ? p.Text : null;
					// InvokeAsync because the progress callback may run outside the renderer's
					// context.
					InvokeAsync(StateHasChanged);
				}
			};
			result = await Api.PrintReportSlipAsync(request, ShownDescription, options);
		}
		finally
		{
			// Runs even if the call throws; the exception then propagates and no dialog is shown.
			_busy = false;
			_progress = null;
			StateHasChanged();
		}
		
		// A 404 is checked before Success and reported as the POS needing an update, not as a
		// print failure.
		if (result.HttpStatus == 404)
		{
			await PosDialogs.InfoAsync(Dialogs, Till, Title, "This POS needs an update to print it.");
			return;
		}
		
		// No usable reply means the outcome is unknown, so NotKnown warns the user to check the
		// printer.
		if (!result.Success || result.Value == null)
		{
			await PosDialogs.InfoAsync(Dialogs, Till, Title, NotKnown(result.Error));
			return;
		}
		
		if (result.Value.IsError)
		{
			await PosDialogs.InfoAsync(Dialogs, Till, Title, result.Value.Message ?? "It could not be printed.");
			return;
		}
		
		Snackbar.Add(result.Value.Message ?? "Printing.", Severity.Success);
	}

	public static string NotKnown(string error)
	{
		// A blank error, or one that already is the warning, yields the warning alone so it never
		// appears twice; otherwise "Timeout." becomes the friendly form of "Timeout." followed by
		// the warning.
		if (string.IsNullOrWhiteSpace(error) || error == "It is not known whether it printed - check the printer before printing it again.")
			return "It is not known whether it printed - check the printer before printing it again.";
		return ApiErrorText.Friendly(error) + " It is not known whether it printed - check the printer before printing it again.";
	}

	[Inject]
	private ISnackbar Snackbar { get; set; }

	[Inject]
	private IDialogService Dialogs { get; set; }

	[Inject]
	private ITillShell Till { get; set; }

	[Inject]
	private WaiterSession Session { get; set; }

	[Inject]
	private JalsaLixApi Api { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!Offered)
			return;
		builder.OpenElement(0, "span");
		builder.AddAttribute(1, "class", "rp-noprint receipt-printer-button");
		builder.OpenComponent<MudButton>(2);
		builder.AddComponentParameter(3, "Size", Size.Small);
		builder.AddComponentParameter(4, "Variant", Variant.Outlined);
		builder.AddComponentParameter(5, "Color", Color.Primary);
		builder.AddComponentParameter(6, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 17H6v-2h12v2zm0-4H6v-2h12v2zm0-4H6V7h12v2zM3 22l1.5-1.5L6 22l1.5-1.5L9 22l1.5-1.5L12 22l1.5-1.5L15 22l1.5-1.5L18 22l1.5-1.5L21 22V2l-1.5 1.5L18 2l-1.5 1.5L15 2l-1.5 1.5L12 2l-1.5 1.5L9 2 7.5 3.5 6 2 4.5 3.5 3 2v20z\"/>");
		builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
		// Also disabled while busy, so the button can't be clicked again during a print.
		builder.AddComponentParameter(8, "Disabled", Disabled || _busy);
		builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, _busy ? Printing : "Print using receipt printer")));
		builder.CloseComponent();
		builder.CloseElement();
	}
}
