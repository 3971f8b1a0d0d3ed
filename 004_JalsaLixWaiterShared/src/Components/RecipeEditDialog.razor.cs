/*
 * A MudBlazor dialog that creates a recipe or edits an existing one. OnInitialized copies the
 * passed recipe's name and description into local fields, so typing never changes the passed
 * object. Save builds a fresh Recipe_Api with the values trimmed and calls create or update
 * depending on IsEdit. It closes the dialog with Ok(true) on success; otherwise it shows an error
 * alert and the dialog stays open.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class RecipeEditDialog : ComponentBase
{
	private string _name;
	private string _descr;
	private bool _busy;
	private string _error;

	[CascadingParameter]
	private IMudDialogInstance MudDialog { get; set; }

	[Parameter]
	public Recipe_Api Recipe { get; set; }

	/// <summary>
	/// A null Recipe or one whose id is Guid.Empty means create; any other id means edit.
	/// </summary>
	private bool IsEdit
	{
		get
		{
			if (Recipe != null)
				return Recipe.recipe_id != Guid.Empty;
			return false;
		}
	}

	/// <summary>
	/// With a null Recipe both fields stay null, giving a blank form.
	/// </summary>
	protected override void OnInitialized()
	{
		if (Recipe != null)
		{
			_name = Recipe.recipe_name;
			_descr = Recipe.recipe_descr;
		}
	}

	private async Task Save()
	{
		// Clears the previous error so a retry doesn't show a stale message.
		_error = null;
		_busy = true;
		// Renders before the await so the Save button shows "Saving…" and is disabled.
		StateHasChanged();
		try
		{
			Recipe_Api request = new Recipe_Api();
			// In create mode the id is sent as Guid.Empty.
			request.recipe_id = (IsEdit ? Recipe.recipe_id : Guid.Empty);
			// A null field stays null; "  Soup " is sent as "Soup".
			request.recipe_name = _name?.Trim();
			request.recipe_descr = _descr?.Trim();
			ApiResult<EntityResult_Api<Recipe_Api>> result;
			if (!IsEdit)
				result = await Api.CreateRecipeAsync(request);
			else
				result = await Api.UpdateRecipeAsync(request);
			
			// Success needs both a successful call and a non-null value that isn't flagged as an
			// error.
			if (result.Success)
			{
				EntityResult_Api<Recipe_Api> value = result.Value;
				if (value != null && !value.IsError)
				{
					// The return skips the error line, but the finally block still clears _busy.
					MudDialog.Close(DialogResult.Ok(true));
					return;
				}
			}
			
			// Error text comes first from the server's message, then the call's error, then
			// fallback wording matching the mode.
			_error = result.Value?.Message ?? result.Error ?? (IsEdit ? "Couldn't save the recipe." : "Couldn't create the recipe.");
		}
		finally
		{
			// Runs even on an exception; the render that follows the click handler then re-enables
			// the buttons.
			_busy = false;
		}
	}

	[Inject]
	private JalsaLixApi Api { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudBlazor.MudDialog>(0);
		builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
		{
			content.OpenComponent<MudTextField<string>>(2);
			content.AddComponentParameter(3, "Label", "Name");
			content.AddComponentParameter(4, "Required", true);
			content.AddComponentParameter(5, "RequiredError", "Name is required");
			content.AddComponentParameter(6, "AutoFocus", true);
			content.AddComponentParameter(7, "Class", "mb-2");
			content.AddComponentParameter(8, "Value", _name);
			// Writing _name back re-renders, so the Save button's disabled state follows the name
			// as it is typed.
			content.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _name = value));
			content.CloseComponent();
			content.OpenComponent<MudTextField<string>>(11);
			content.AddComponentParameter(12, "Label", "Description");
			content.AddComponentParameter(13, "Lines", 6);
			content.AddComponentParameter(14, "Margin", Margin.Dense);
			content.AddComponentParameter(15, "Class", "mb-2");
			content.AddComponentParameter(16, "Value", _descr);
			content.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _descr = value));
			content.CloseComponent();
			// The alert only appears after a failed save and stays until the next Save.
			if (_error != null)
			{
				content.OpenComponent<ApiErrorAlert>(18);
				content.AddComponentParameter(19, "Error", _error);
				content.AddComponentParameter(20, "Dense", true);
				content.AddComponentParameter(21, "Class", "mt-2");
				content.CloseComponent();
			}
		}));
		builder.AddAttribute(22, "DialogActions", (RenderFragment)(actions =>
		{
			actions.OpenComponent<MudButton>(23);
			// Cancel closes the dialog with no result, so the caller can tell it apart from
			// Ok(true).
			actions.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
			actions.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddContent(26, "Cancel")));
			actions.CloseComponent();
			actions.OpenComponent<MudButton>(28);
			actions.AddComponentParameter(29, "Color", Color.Primary);
			actions.AddComponentParameter(30, "Variant", Variant.Filled);
			// A blank or whitespace-only name keeps Save disabled, as does a save already in
			// progress.
			actions.AddComponentParameter(31, "Disabled", string.IsNullOrWhiteSpace(_name) || _busy);
			actions.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
			actions.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, _busy ? "Saving…" : IsEdit ? "Save" : "Create")));
			actions.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
