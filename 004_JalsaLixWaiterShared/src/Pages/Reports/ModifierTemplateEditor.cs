/*
 * Blazor page that loads one modifier template and lets the user edit its name, flags and steps in
 * place, then sends the whole object back on save. When parameters change, OnParametersSetAsync
 * calls LoadAsync, which fetches the menu-editor defaults and the template (or builds a blank one)
 * into _template. BuildRenderTree and its helpers show that object. Text fields, check boxes, sort
 * and remove buttons and the step dialog all change it directly and set _changed. SaveAsync
 * creates or updates from the same object, and _saving and _changed decide whether the Save button
 * is enabled.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using static JalsaLix.Waiter.Shared.Pages.Reports.EditorParts;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// A modifier template's editor, opened from the template list (New, a row, a copy): its name and
/// flags, and its steps in order, each under its header ("Extras - Choose up to 3") with its
/// buttons on the step's grid as their receipt lines. A step opens in
/// <see cref="ModifierStepEditDialog"/>; its buttons sort by name. A new template is created on
/// Save and its editor opens; an existing one is saved whole, steps and buttons with it.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/modifiertemplates/new")]
[Route("/backoffice/modifiertemplates/{Id:guid}")]
public class ModifierTemplateEditor : ComponentBase
{
    /// <summary>The template to edit; null on /new.</summary>
    [Parameter] public Guid? Id { get; set; }

    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] private AppCrumbs Crumbs { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Edited in place by every field and dialog. After an update save it is replaced with the
    /// server's copy.
    /// </summary>
    private ModifierTemplate_Api? _template;
    /// <summary>
    /// Null when the defaults call fails; AddStepAsync then falls back to a 4×4 grid.
    /// </summary>
    private MenuEditorDefaults_Api? _defaults;
    /// <summary>
    /// _changed only gates Save for an existing template; a new one can be saved without any edit.
    /// </summary>
    private bool _loading = true, _saving, _needsLogin, _changed;
    private string? _error;
    /// <summary>The id the page shows, so a move from /new to the created template loads it.</summary>
    private Guid? _shown = Guid.NewGuid();

    /// <summary>
    /// An existing template with a blank or missing name shows "Modifier template" rather than an
    /// empty heading.
    /// </summary>
    private string Title => Id is null ? "New modifier template"
        : string.IsNullOrWhiteSpace(_template?.modifier_template_name) ? "Modifier template" : _template.modifier_template_name;

    protected override async Task OnParametersSetAsync()
    {
        // Skips a reload when parameters are set again for the same Id, so unsaved edits survive.
        // _shown starts as a fresh Guid, which differs from both null and the route id, so the
        // first call always loads.
        if (_shown == Id) return;
        _shown = Id;
        // Without a selected site the page leaves before loading, so _loading stays true.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // With no token nothing is fetched; the sign-in prompt shows instead of the spinner.
        if (string.IsNullOrEmpty(Api.BearerToken)) { _needsLogin = true; _loading = false; return; }
        _loading = true; _error = null; _changed = false;
        // A failed defaults call is not an error here; it just leaves _defaults null.
        _defaults = (await Api.GetMenuEditorDefaultsAsync()).Value?.Item;
        if (Id is { } id)
        {
            var r = await Api.GetModifierTemplateAsync(id);
            // The error text prefers the server's Message, then the transport Error, then a fixed
            // fallback.
            if (!r.Success || r.Value?.Item is not { } template)
            {
                _error = r.Value?.Message ?? r.Error ?? "Couldn't load the modifier template.";
                _loading = false;
                return;
            }
            _template = template;
        }
        else _template = new ModifierTemplate_Api { modifier_template_name = "", modifier_template_descr = "", modifier_template_is_active = true };
        // Normalised once here so rendering, Count, Add and Remove never meet a null step list.
        _template.modifier_template_steps ??= new();
        _loading = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so Blazor can diff frames; helpers wrap their
        // own numbers in regions.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, Title)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px; max-width:1100px;");
        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.ModifierTemplateEditor(Title));
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.h6);
        builder.AddComponentParameter(14, "Class", "flex-grow-1");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(16, Title)));
        builder.CloseComponent();
        // The disabled test reads as _saving || (Id is not null && !_changed). On /new with no
        // edits _changed is false but Id is null, so Save stays enabled; on an existing template
        // it needs a change.
        if (_template is not null && Session.CanWrite && Session.CanAccessItems)
            Button(this, builder, 17, _saving ? "Saving…" : "Save", Icons.Material.Filled.Save, SaveAsync, Variant.Filled, _saving || Id is not null && !_changed);
        builder.CloseElement();

        // The checks run in order: loading, then error, then sign-in, then permission, then the
        // template itself, so only one state shows at a time.
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(18);
            builder.AddComponentParameter(19, "Indeterminate", true);
            builder.CloseComponent();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(20);
            builder.AddComponentParameter(21, "Error", _error);
            // Retry reruns LoadAsync, which clears _error and shows the spinner again.
            builder.AddComponentParameter(22, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            Alert(builder, 23, Severity.Info, "Sign in to load this page.");
            // The current page's base-relative path is escaped into returnUrl so login can come
            // back here.
            Button(this, builder, 24, "Sign in", Icons.Material.Filled.Login,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri))), Variant.Filled);
        }
        else if (!Session.CanAccessItems) Alert(builder, 25, Severity.Warning, "You do not have permission to view this.");
        else if (_template is { } t)
        {
            // The region lets BuildTemplate number its frames from 0 without clashing with this
            // method's numbers.
            builder.OpenRegion(26);
            BuildTemplate(builder, t);
            builder.CloseRegion();
        }
        builder.CloseElement();
    }

    private void BuildTemplate(RenderTreeBuilder b, ModifierTemplate_Api t)
    {
        b.OpenComponent<MudPaper>(0);
        b.AddComponentParameter(1, "Class", "pa-3 mb-3");
        b.AddComponentParameter(2, "Elevation", 1);
        b.AddAttribute(3, "ChildContent", (RenderFragment)(p =>
        {
            Field(p, 0, "Name", t.modifier_template_name, v => t.modifier_template_name = v);
            Field(p, 1, "Description", t.modifier_template_descr, v => t.modifier_template_descr = v);
            p.OpenElement(2, "div");
            p.AddAttribute(3, "class", "d-flex flex-wrap");
            p.AddAttribute(4, "style", "gap:12px;");
            Check(p, 5, "Active", t.modifier_template_is_active, v => t.modifier_template_is_active = v);
            Check(p, 6, "Defaults only", t.modifier_template_is_defaults_only, v => t.modifier_template_is_defaults_only = v);
            p.CloseElement();
        }));
        b.CloseComponent();

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "d-flex align-center mb-2");
        b.OpenComponent<MudText>(6);
        b.AddComponentParameter(7, "Typo", Typo.subtitle1);
        b.AddComponentParameter(8, "Class", "flex-grow-1");
        // Reads "1 step" for one and "{n} steps" otherwise, including "0 steps".
        b.AddAttribute(9, "ChildContent", (RenderFragment)(x => x.AddContent(10, t.modifier_template_steps.Count == 1 ? "1 step" : $"{t.modifier_template_steps.Count} steps")));
        b.CloseComponent();
        Button(this, b, 11, "Add step", Icons.Material.Filled.Add, AddStepAsync, Variant.Outlined);
        b.CloseElement();

        foreach (var step in t.modifier_template_steps)
        {
            b.OpenComponent<MudPaper>(12);
            // Keying by the step object lets Blazor match each paper to its step when one is
            // removed from the middle of the list.
            b.SetKey(step);
            b.AddComponentParameter(13, "Class", "pa-3 mb-3 modifier-step");
            b.AddComponentParameter(14, "Elevation", 1);
            // Inactive steps render dimmed rather than hidden.
            b.AddComponentParameter(15, "Style", step.step_is_active ? null : "opacity:.6;");
            b.AddAttribute(16, "ChildContent", (RenderFragment)(p => BuildStep(p, t, step)));
            b.CloseComponent();
        }
    }

    private void BuildStep(RenderTreeBuilder p, ModifierTemplate_Api t, ModifierStep_Api step)
    {
        p.OpenElement(0, "div");
        p.AddAttribute(1, "class", "d-flex align-center mb-2");
        p.AddAttribute(2, "style", "gap:4px;");
        p.OpenComponent<MudText>(3);
        p.AddComponentParameter(4, "Typo", Typo.subtitle2);
        p.AddComponentParameter(5, "Class", "flex-grow-1 step-header");
        p.AddAttribute(6, "ChildContent", (RenderFragment)(x => x.AddContent(7, MenuEditorShared.StepHeader(step.step_name, step.step_min_selected, step.step_max_selected))));
        p.CloseComponent();
        Button(this, p, 8, "Edit", Icons.Material.Filled.Edit, () => EditStepAsync(step), Variant.Text);
        Button(this, p, 9, "A-Z", Icons.Material.Filled.SortByAlpha, () => Sort(step, true), Variant.Text);
        Button(this, p, 10, "Z-A", Icons.Material.Filled.SortByAlpha, () => Sort(step, false), Variant.Text);
        // Removes from the live list at once, with no confirmation; the change is only persisted
        // on Save.
        Button(this, p, 11, "Remove", Icons.Material.Filled.Delete, () => { t.modifier_template_steps.Remove(step); _changed = true; }, Variant.Text, color: Color.Error);
        p.CloseElement();

        // A null button list is treated as empty for display only and is not written back to the
        // step.
        var buttons = step.step_buttons ?? new();
        if (buttons.Count == 0)
        {
            p.OpenComponent<MudText>(12);
            p.AddComponentParameter(13, "Typo", Typo.caption);
            p.AddAttribute(14, "ChildContent", (RenderFragment)(x => x.AddContent(15, "No buttons.")));
            p.CloseComponent();
            return;
        }
        // The step's grid as the till shows it, each button as the line it prints.
        p.OpenElement(16, "div");
        // Columns are clamped to at least 1: step_columns 0 gives repeat(1, …). Rows are a fixed
        // 48px and are added implicitly as positions need them.
        p.AddAttribute(17, "style", $"display:grid; grid-template-columns:repeat({Math.Max(1, step.step_columns)}, minmax(0, 1fr)); grid-auto-rows:48px; gap:4px;");
        // Row-then-column order keeps the DOM in reading order; the explicit grid-column and
        // grid-row still place each cell.
        foreach (var button in buttons.OrderBy(x => x.button_posy).ThenBy(x => x.button_posx))
        {
            // A button's own price overrides the resolved one; both may be null.
            var price = button.button_brutto ?? button.button_resolved_brutto;
            p.OpenElement(18, "div");
            p.SetKey(button);
            p.AddAttribute(19, "class", "modifier-button");
            // Positions are zero-based but CSS grid lines start at 1, so posx 0, posy 2 lands in
            // column 1, row 3. A background and a contrasting text colour are added only when
            // CssColor yields a value.
            p.AddAttribute(20, "style", $"grid-column:{button.button_posx + 1}; grid-row:{button.button_posy + 1}; border:1px solid var(--mud-palette-lines-default); border-radius:6px; padding:4px 6px; font-size:13px; overflow:hidden;"
                + (MenuGridShared.CssColor(button.button_backcolor) is { } back ? $" background:{back}; color:{MenuGridShared.ContrastText(button.button_backcolor!.Value)};" : "")
                + (button.button_is_active ? "" : " opacity:.5;"));
            p.AddContent(21, MenuEditorShared.ModifierReceiptLine(MenuEditorShared.SortName(button), button.button_qty, button.button_add_cost, price, button.button_is_print_add_cost));
            p.CloseElement();
        }
        p.CloseElement();
    }

    // ── Changes ─────────────────────────────────────────────────

    private void Sort(ModifierStep_Api step, bool asc)
    {
        // SortStepButtons reorders the step's buttons in place, so the template must be marked
        // changed.
        MenuEditorShared.SortStepButtons(step, asc);
        _changed = true;
    }

    /// <summary>The step dialog writes the step itself; OK marks the template changed.</summary>
    private async Task<bool> ShowStepAsync(ModifierStep_Api step, string title)
    {
        var parameters = new DialogParameters<ModifierStepEditDialog> { { x => x.Step, step } };
        var dialog = await Dialog.ShowAsync<ModifierStepEditDialog>(title, parameters, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        // A null result counts as cancel, and cancel leaves _changed as it was.
        if (result is null || result.Canceled) return false;
        _changed = true;
        return true;
    }

    private Task EditStepAsync(ModifierStep_Api step) => ShowStepAsync(step, "Edit step");

    /// <summary>A new step starts on the menu editor's default grid for modifier steps.</summary>
    private async Task AddStepAsync()
    {
        // The new step exists only in this method until the dialog returns OK.
        var step = new ModifierStep_Api
        {
            step_name = "", step_is_active = true, step_go_to_next_if_all = true,
            step_columns = _defaults?.modifcat_columns ?? 4, step_rows = _defaults?.modifcat_rows ?? 4, step_buttons = new(),
        };
        // Appended only after OK; ShowStepAsync has already set _changed.
        if (await ShowStepAsync(step, "New step")) _template!.modifier_template_steps.Add(step);
    }

    /// <summary>Creates the template and opens its editor, or saves the one shown.</summary>
    private async Task SaveAsync()
    {
        // Non-null here because the Save button renders only when _template is loaded.
        var t = _template!;
        // Once the call yields, the button shows "Saving…" and is disabled, which blocks a second
        // save in flight.
        _saving = true;
        try
        {
            // /new creates and an existing id updates. Both receive the whole template, steps and
            // buttons included.
            var r = Id is null ? await Api.CreateModifierTemplateAsync(t) : await Api.UpdateModifierTemplateAsync(t);
            if (!r.Success || r.Value?.Item is not { } saved)
            {
                Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't save the modifier template.", Severity.Error);
                return;
            }
            // Cleared before leaving so the reloaded editor does not start out dirty.
            _changed = false;
            if (Id is null)
            {
                Snackbar.Add("Modifier template created.", Severity.Success);
                // replace keeps /new out of history. The new Id differs from _shown, so
                // OnParametersSetAsync reloads the created template from the server.
                Nav.NavigateTo($"backoffice/modifiertemplates/{saved.modifier_template_id}", replace: true);
                return;
            }
            // The server's copy becomes the edited object and gets the same null-list
            // normalisation as LoadAsync.
            saved.modifier_template_steps ??= new();
            _template = saved;
            Snackbar.Add("Modifier template saved.", Severity.Success);
        }
        finally { _saving = false; }
    }

    // ── Small builders ──────────────────────────────────────────

    private void Field(RenderTreeBuilder b, int seq, string label, string? value, Action<string> changed)
    {
        // The region gives each field its own numbering scope, so several calls with different seq
        // values can reuse 0–5 inside.
        b.OpenRegion(seq);
        b.OpenComponent<MudTextField<string>>(0);
        b.AddComponentParameter(1, "Label", label);
        // Immediate pushes every keystroke, so Save enables as soon as the text changes.
        b.AddComponentParameter(2, "Immediate", true);
        b.AddComponentParameter(3, "Class", "mb-2");
        b.AddComponentParameter(4, "Value", value);
        // Writes the model through the caller's setter first, then marks the template dirty.
        b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { changed(v); _changed = true; }));
        b.CloseComponent();
        b.CloseRegion();
    }

    private void Check(RenderTreeBuilder b, int seq, string label, bool value, Action<bool> changed)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudCheckBox<bool>>(0);
        b.AddComponentParameter(1, "Dense", true);
        b.AddComponentParameter(2, "Label", label);
        b.AddComponentParameter(3, "Value", value);
        // Same pattern as Field: the setter updates the model, then the template is flagged
        // changed.
        b.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => { changed(v); _changed = true; }));
        b.CloseComponent();
        b.CloseRegion();
    }
}
