/*
 * A dialog applies one change to every article in ArticleIds, chosen by the Mode string, by
 * sending either a bulk-edit request or a send-to-menu request. OnInitializedAsync fetches only
 * the lookup lists the Mode needs and fills the private fields that the selects read and write.
 * CanApply gates the apply button, and Apply picks the endpoint by Mode: menu-tab and
 * modifier-step modes post ArticleSendToMenuRequest_Api, and every other mode posts
 * BuildRequest(). On success the dialog closes with the returned item as its result; otherwise it
 * stays open and shows the error. The markup is built by hand in BuildRenderTree, and _tabs and
 * _targetId are shared between the menu-tab picker and the modifier-step picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Applies one bulk change to a set of articles.
///
/// The mode names double as the `action` strings of the bulk-edit request.
/// Each mode fills in its own part of ArticleBulkEditRequest.
/// </summary>
public class ArticleBulkDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the hosting MudBlazor dialog; Apply closes it with the result and the Cancel
    /// button cancels it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Source of every lookup list and of both write calls.
    /// </summary>
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// Printer-group-slot mode: the slot (1..5) to preselect. Ignored elsewhere.
    [Parameter] public int? Slot { get; set; }

    /// <summary>
    /// One of the Modes constants. An unknown value gives an empty intro, no picker, and a
    /// BuildRequest with no action set.
    /// </summary>
    [Parameter, EditorRequired] public string Mode { get; set; } = "";

    /// <summary>
    /// The articles every change applies to; with none, CanApply stays false.
    /// </summary>
    [Parameter, EditorRequired] public List<Guid> ArticleIds { get; set; } = [];

    /// <summary>
    /// Singular word used in the intro, the button text and the printer-group helper text; a plural
    /// is formed by appending "s".
    /// </summary>
    [Parameter] public string Noun { get; set; } = "item";

    /// <summary>
    /// _loading starts true so the first render shows the spinner and a disabled button until
    /// OnInitializedAsync finishes; _busy is true while Apply waits on the server.
    /// </summary>
    private bool _loading = true, _busy;
    /// <summary>
    /// Loaded in every mode, because NameOf and both printer-group modes read it.
    /// </summary>
    private List<PrinterGroup_Api> _printerGroups = [];
    private List<ModifierTemplate_Api> _modifierTemplates = [];
    private List<Department_Api> _departments = [];
    private List<Group_Api> _groups = [];
    private List<Tax_Api> _taxes = [];
    private List<Menu_Api> _menus = [];
    /// <summary>
    /// Holds either the tabs of the picked menu or the steps of the picked modifier template, as id
    /// and display name; an empty list disables the second select.
    /// </summary>
    private List<(Guid Id, string Name)> _tabs = [];
    /// <summary>
    /// Ticked printer groups in PrinterGroups mode; the select replaces the whole collection on
    /// each change, and BuildRequest only tests membership in it.
    /// </summary>
    private IReadOnlyCollection<Guid> _devGroupIds = new HashSet<Guid>();
    /// <summary>
    /// Each picker's choice; null means nothing picked, which some modes send as a clear.
    /// </summary>
    private Guid? _devGroupId, _modifierTemplateId, _departmentId, _groupId, _taxId;
    /// <summary>
    /// _targetId is the tab or step the articles are sent to, and it is reset whenever the menu or
    /// template changes.
    /// </summary>
    private Guid? _menuId, _templateId, _targetId;
    /// <summary>
    /// Printer-group slot, 1 to 5; OnInitializedAsync may overwrite it from the Slot parameter.
    /// </summary>
    private int _slot = 1;
    /// <summary>
    /// First error to show; the alert under the pickers renders only while this is non-null.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Mode values accepted by the Mode parameter.
    /// </summary>
    public static class Modes
    {
        public const string PrinterGroups = "printer_groups";
        public const string PrinterGroupSlot = "printer_group_slot";
        public const string ModifierTemplate = "modifier_template";
        public const string Department = "department";
        public const string Group = "group";
        public const string EatInTax = "eatin_tax";
        public const string TakeawayTax = "takeaway_tax";
        public const string ScaleOn = "scale_on";
        public const string ScaleOff = "scale_off";
        /// Adds the articles to a menu TAB.
        public const string MenuTab = "menu_tab";
        /// The same, but as the tab's free modifiers (skipped where already placed).
        public const string MenuTabFree = "menu_tab_free";
        /// Adds the articles to a modifier STEP, under a modifier template.
        public const string ModifierStep = "modifier_step";
    }

    /// <summary>
    /// Shorthand for the article count, used in the texts and in CanApply.
    /// </summary>
    private int N => ArticleIds.Count;
    /// <summary>
    /// For example, with Noun "article", N=1 gives "1 article" and N=3 gives "3 articles".
    /// </summary>
    private string Items => $"{N} {Noun}{(N == 1 ? "" : "s")}";

    /// <summary>
    /// One intro sentence per mode; an unrecognised mode falls to the empty string.
    /// </summary>
    private string Intro => Mode switch
    {
        Modes.PrinterGroups => $"Replace the printer groups of {Items} with the ones picked here.",
        Modes.PrinterGroupSlot => $"Set one printer group slot on {Items}; their other slots stay as they are.",
        Modes.ModifierTemplate => $"Set the modifier template of {Items}.",
        Modes.Department => $"Move {Items} to a department.",
        Modes.Group => $"Move {Items} to a report group.",
        Modes.EatInTax => $"Set the Eat In tax of {Items}.",
        Modes.TakeawayTax => $"Set the Takeaway tax of {Items}.",
        Modes.ScaleOn => $"Sell {Items} by weight (scale on).",
        Modes.ScaleOff => $"Stop selling {Items} by weight (scale off).",
        Modes.MenuTab => $"Send {Items} to a menu tab.",
        Modes.MenuTabFree => $"Send {Items} to a menu tab as free modifiers.",
        Modes.ModifierStep => $"Send {Items} to a modifier step.",
        _ => ""
    };

    /// <summary>
    /// Send-type modes say "Send 3 articles"; every other mode says "Change 3 articles".
    /// </summary>
    private string ApplyText => Mode is Modes.MenuTab or Modes.MenuTabFree or Modes.ModifierStep
        ? $"Send {Items}"
        : $"Change {Items}";

    /// <summary>
    /// Department, group, tax and send-type modes need a picked id. The remaining modes accept a
    /// null choice (a cleared slot or template, or no printer groups ticked), so they only need
    /// loading finished, nothing busy and at least one article.
    /// </summary>
    private bool CanApply => !_loading && !_busy && N > 0 && Mode switch
    {
        Modes.Department => _departmentId.HasValue,
        Modes.Group => _groupId.HasValue,
        Modes.EatInTax or Modes.TakeawayTax => _taxId.HasValue,
        Modes.MenuTab or Modes.MenuTabFree or Modes.ModifierStep => _targetId.HasValue,
        _ => true
    };

    /// <summary>
    /// A Slot of 3 preselects slot 3, while a Slot of 0 or 7 leaves slot 1.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // An out-of-range Slot keeps the default of 1.
        if (Slot is >= 1 and <= 5) _slot = Slot.Value;
        // The finally block clears _loading even when a call throws, so the spinner never stays
        // forever; the exception itself still propagates.
        try
        {
            // Every picker loads one page of up to 1000 rows, in a set order.
            var pgs = await Api.GetPrinterGroupsAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "printer_group_display_weight" });
            // A failed or empty response leaves an empty list rather than null, so the selects and
            // NameOf can enumerate it safely.
            _printerGroups = pgs.Value?.Items ?? [];
            // Plain assignment here, then ??= below, so the first failing call's error is kept: if
            // printer groups and departments both fail, the printer-group error is shown.
            _error = pgs.Success ? null : pgs.Error;

            // ModifierStep also needs the templates, because its first select picks a template
            // before its steps are loaded.
            if (Mode is Modes.ModifierTemplate or Modes.ModifierStep)
            {
                var mts = await Api.GetModifierTemplatesAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "modifier_template_name" });
                _modifierTemplates = mts.Value?.Items ?? [];
                // Keeps any earlier error and only records this one if none is set yet.
                _error ??= mts.Success ? null : mts.Error;
            }
            if (Mode == Modes.Department)
            {
                var ds = await Api.GetDepartmentsAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "department_display_weight" });
                _departments = ds.Value?.Items ?? [];
                _error ??= ds.Success ? null : ds.Error;
            }
            if (Mode == Modes.Group)
            {
                var gs = await Api.GetGroupsAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "group_display_weight" });
                _groups = gs.Value?.Items ?? [];
                _error ??= gs.Success ? null : gs.Error;
            }
            if (Mode is Modes.EatInTax or Modes.TakeawayTax)
            {
                var xs = await Api.GetTaxesAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "tax_rate" });
                _taxes = xs.Value?.Items ?? [];
                _error ??= xs.Success ? null : xs.Error;
            }
            // Send-type modes need the menu list to pick a menu (or, for ModifierStep, it is
            // loaded alongside the templates).
            if (Mode is Modes.MenuTab or Modes.MenuTabFree or Modes.ModifierStep)
            {
                // Only menus of type 0 are offered.
                var ms = await Api.GetMenusAsync(new MenuListRequest_Api
                {
                    PageSize = 1000,
                    menu_type_filter = 0,
                    SortBy = "menu_name"
                });
                // The server filter is repeated on the client, so a menu of another type never
                // reaches the select even if the server returns one.
                _menus = (ms.Value?.Items ?? []).Where(x => x.menu_type == 0).ToList();
                _error ??= ms.Success ? null : ms.Error;
                // A single menu is the only possible choice — load its tabs
                // now rather than making the user pick a menu from a list of one.
                if (_menus.Count == 1) await OnMenuChanged(_menus[0].menu_id);
            }
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// Runs when the Menu select changes and once from OnInitializedAsync when only one menu
    /// exists; it loads that menu's tabs into _tabs.
    /// </summary>
    private async Task OnMenuChanged(Guid? id)
    {
        // The picked menu and the target tab are cleared together, so a tab from a previously
        // picked menu can't be sent with the new one.
        _menuId = id;
        _targetId = null;
        _tabs = [];
        // Clearing the menu stops here with _tabs empty, which disables the Tab select.
        if (id is not { } menu) return;

        var r = await Api.GetMenuDetailAsync(menu);
        // Tabs keep the server's order; a blank name shows as "(no name)" so the item is still
        // visible and selectable.
        _tabs = (r.Value?.Item?.menu_categories ?? [])
            .Select(c => (c.category_id, Name: string.IsNullOrWhiteSpace(c.category_name) ? "(no name)" : c.category_name))
            .ToList();
        // Tabs are filled from whatever came back before the error check, and the message prefers
        // the response body's text, then the transport error, then a fixed fallback.
        if (!r.Success || r.Value?.IsError == true)
            _error = r.Value?.Message ?? r.Error ?? "Couldn't load the menu.";
    }

    /// <summary>
    /// The template-to-steps counterpart of OnMenuChanged, with the same reset-then-load order into
    /// _tabs and _targetId.
    /// </summary>
    private async Task OnTemplateChanged(Guid? id)
    {
        _templateId = id;
        _targetId = null;
        _tabs = [];
        if (id is not { } template) return;

        // Steps keep the server's order, with blank names shown as "(no name)".
        var r = await Api.GetModifierTemplateAsync(template);
        _tabs = (r.Value?.Item?.modifier_template_steps ?? [])
            .Select(s => (s.step_id, Name: string.IsNullOrWhiteSpace(s.step_name) ? "(no name)" : s.step_name))
            .ToList();
        // Same error preference as for a menu: body message, then transport error, then the
        // fallback text.
        if (!r.Success || r.Value?.IsError == true)
            _error = r.Value?.Message ?? r.Error ?? "Couldn't load the template.";
    }

    /// <summary>
    /// Sends the chosen change once; the button is disabled while _busy, so a second click can't
    /// start a second request.
    /// </summary>
    private async Task Apply()
    {
        // The explicit render shows "Working…" and disables the button before the await, and
        // clearing _error hides the previous attempt's alert.
        _busy = true; _error = null; StateHasChanged();
        try
        {
            // "Send to a tab / step" writes to the MENU, not to the articles, so it
            // shares no shape with the bulk write.
            var res = Mode is Modes.MenuTab or Modes.MenuTabFree or Modes.ModifierStep
                ? await Api.SendArticlesToMenuAsync(new ArticleSendToMenuRequest_Api
                {
                    article_ids = ArticleIds,
                    menu_category_id = Mode == Modes.ModifierStep ? null : _targetId,
                    as_free_modifier = Mode == Modes.MenuTabFree,
                    modifier_step_id = Mode == Modes.ModifierStep ? _targetId : null
                })
                : await Api.BulkEditArticlesAsync(BuildRequest());

            // Both write calls return the same response shape. Only a successful call that carries
            // an item closes the dialog, handing that item back to whoever opened it; anything
            // else keeps the dialog open with a message.
            if (res.Success && res.Value?.Item is { } result)
                MudDialog.Close(DialogResult.Ok(result));
            else
                _error = res.Value?.Message ?? res.Error ?? "The change failed.";
        }
        finally { _busy = false; StateHasChanged(); }
    }

    /// <summary>
    /// Builds the articles-side request for the non-send modes; Apply never calls it for MenuTab,
    /// MenuTabFree or ModifierStep. Each case sets action plus only the field that mode uses,
    /// leaving the rest at their defaults.
    /// </summary>
    public ArticleBulkEditRequest_Api BuildRequest()
    {
        // Every request carries the same list instance as ArticleIds.
        var r = new ArticleBulkEditRequest_Api { article_ids = ArticleIds };
        switch (Mode)
        {
            case Modes.PrinterGroups:
                // For example, with list order A,B,C,D,E,F and F and B ticked, dev_group_ids is
                // [B,F]; with all six ticked it is [A,B,C,D,E]; with none ticked it is empty.
                r.action = Modes.PrinterGroups;
                // The ticked ones in the printer-group list's order, at most five.
                r.dev_group_ids = _printerGroups
                    .Select(p => p.printer_group_id)
                    .Where(id => _devGroupIds.Contains(id))
                    .Take(5)
                    .ToList();
                break;
            case Modes.PrinterGroupSlot:
                r.action = Modes.PrinterGroupSlot;
                // Only the one slot is named, so the server can leave the other slots alone; a
                // null _devGroupId is sent as is to clear that slot.
                r.slot = _slot;
                r.dev_group_id = _devGroupId;
                break;
            case Modes.ModifierTemplate:
                r.action = Modes.ModifierTemplate;
                // Null is sent when the select was cleared, which removes the template.
                r.modifier_template_id = _modifierTemplateId;
                break;
            case Modes.Department:
                r.action = Modes.Department;
                r.department_id = _departmentId;
                break;
            case Modes.Group:
                r.action = Modes.Group;
                r.group_id = _groupId;
                break;
            case Modes.EatInTax:
                r.action = Modes.EatInTax;
                // Both tax modes fill tax_id, and only the action string tells eat-in from
                // takeaway.
                r.tax_id = _taxId;
                break;
            case Modes.TakeawayTax:
                r.action = Modes.TakeawayTax;
                r.tax_id = _taxId;
                break;
            // Both scale modes share the action "scale" and differ only in is_scale: true for
            // ScaleOn, false for ScaleOff.
            case Modes.ScaleOn:
            case Modes.ScaleOff:
                r.action = "scale";
                r.is_scale = Mode == Modes.ScaleOn;
                break;
        }
        return r;
    }

    /// <summary>
    /// The dialog shell with two fragments: the pickers in DialogContent and the buttons in
    /// DialogActions.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the intro, then either the spinner or the mode's pickers, then the error alert. Each
    /// branch uses its own sequence numbers so the renderer can match elements across renders.
    /// </summary>
    private void RenderContent(RenderTreeBuilder b)
    {
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.body2);
        b.AddComponentParameter(2, "Class", "mb-3");
        b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(0, Intro)));
        b.CloseComponent();

        // While loading, no picker is drawn, so none can bind to a list that is still empty.
        if (_loading)
        {
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "d-flex align-center");
            b.AddAttribute(6, "style", "gap:8px;");
            b.OpenComponent<MudProgressCircular>(7);
            b.AddComponentParameter(8, "Indeterminate", true);
            b.AddComponentParameter(9, "Size", Size.Small);
            b.CloseComponent();
            b.AddContent(10, " Loading…");
            b.CloseElement();
        }
        else
        {
            switch (Mode)
            {
                // A multi-select bound to the _devGroupIds set, with items in the loaded
                // printer-group order.
                case Modes.PrinterGroups:
                    b.OpenComponent<MudSelect<Guid>>(11);
                    b.AddComponentParameter(12, "MultiSelection", true);
                    b.AddComponentParameter(13, "Label", "Printer groups (up to 5)");
                    b.AddComponentParameter(14, "Variant", Variant.Outlined);
                    b.AddComponentParameter(15, "Dense", true);
                    b.AddComponentParameter(16, "Clearable", true);
                    b.AddComponentParameter(17, "HelperText", $"None ticked = the {Noun}s print nowhere.");
                    b.AddComponentParameter(18, "SelectedValues", _devGroupIds);
                    // Each change replaces _devGroupIds with the collection the select reports.
                    b.AddComponentParameter(19, "SelectedValuesChanged",
                        EventCallback.Factory.Create<IReadOnlyCollection<Guid>>(this, v => _devGroupIds = v));
                    // Selected ids are shown by name through NameOf; a Guid converts implicitly to
                    // the nullable it expects.
                    b.AddComponentParameter(20, "ToStringFunc", new Func<Guid, string?>(id => NameOf(id)));
                    b.AddAttribute(20, "ChildContent", Options(_printerGroups, p => p.printer_group_id, p => p.printer_group_name));
                    b.CloseComponent();
                    break;

                // A slot number select sits next to a clearable printer-group select in one flex
                // row.
                case Modes.PrinterGroupSlot:
                    b.OpenElement(21, "div");
                    b.AddAttribute(22, "class", "d-flex");
                    b.AddAttribute(23, "style", "gap:12px;");
                    b.OpenComponent<MudSelect<int>>(24);
                    b.AddComponentParameter(25, "Label", "Slot");
                    b.AddComponentParameter(26, "Variant", Variant.Outlined);
                    b.AddComponentParameter(27, "Dense", true);
                    b.AddComponentParameter(28, "Style", "max-width:110px;");
                    b.AddComponentParameter(29, "Value", _slot);
                    b.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<int>(this, v => _slot = v));
                    // Offers exactly slots 1 to 5, matching the range accepted for the Slot
                    // parameter.
                    b.AddAttribute(31, "ChildContent", Options(Enumerable.Range(1, 5), s => s, s => s.ToString()));
                    b.CloseComponent();
                    // Clearing this select leaves _devGroupId null, which BuildRequest sends to
                    // empty the slot.
                    GuidSelect(b, 32, "Printer group", _devGroupId,
                        EventCallback.Factory.Create<Guid?>(this, v => _devGroupId = v),
                        Options(_printerGroups, p => (Guid?)p.printer_group_id, p => p.printer_group_name),
                        placeholder: "None (clear the slot)", clearable: true);
                    b.CloseElement();
                    break;

                case Modes.ModifierTemplate:
                    // Clearable, so null can be sent to take the template off.
                    GuidSelect(b, 33, "Modifier template", _modifierTemplateId,
                        EventCallback.Factory.Create<Guid?>(this, v => _modifierTemplateId = v),
                        Options(_modifierTemplates, t => (Guid?)t.modifier_template_id, t => t.modifier_template_name),
                        placeholder: "None (take it off)", clearable: true);
                    break;

                case Modes.Department:
                    // Not clearable, because CanApply needs a department id.
                    GuidSelect(b, 34, "Department", _departmentId,
                        EventCallback.Factory.Create<Guid?>(this, v => _departmentId = v),
                        Options(_departments, d => (Guid?)d.department_id, d => d.department_name));
                    break;

                case Modes.Group:
                    GuidSelect(b, 35, "Report group", _groupId,
                        EventCallback.Factory.Create<Guid?>(this, v => _groupId = v),
                        Options(_groups, g => (Guid?)g.group_id, g => g.group_name));
                    break;

                case Modes.EatInTax:
                case Modes.TakeawayTax:
                    // Shows "name - description" when a description exists, otherwise just the
                    // name.
                    GuidSelect(b, 36, "Tax", _taxId,
                        EventCallback.Factory.Create<Guid?>(this, v => _taxId = v),
                        Options(_taxes, t => (Guid?)t.tax_id,
                            t => string.IsNullOrWhiteSpace(t.tax_descr) ? t.tax_name : t.tax_name + " - " + t.tax_descr),
                        helper: "The price incl. tax stays; the price excl. tax is worked out again.");
                    break;

                // Two steps: the Menu select calls OnMenuChanged, which fills _tabs, and only then
                // does the Tab select become usable.
                case Modes.MenuTab:
                case Modes.MenuTabFree:
                    b.OpenElement(37, "div");
                    b.AddAttribute(38, "class", "d-flex flex-wrap");
                    b.AddAttribute(39, "style", "gap:12px;");
                    GuidSelect(b, 40, "Menu", _menuId,
                        EventCallback.Factory.Create<Guid?>(this, OnMenuChanged),
                        Options(_menus, m => (Guid?)m.menu_id, m => $"{m.menu_name} ({m.menu_ctrlmode_name})"),
                        style: "min-width:200px;");
                    // Disabled while no tabs are loaded, which also keeps _targetId null and the
                    // apply button off.
                    GuidSelect(b, 41, "Tab", _targetId,
                        EventCallback.Factory.Create<Guid?>(this, v => _targetId = v),
                        Options(_tabs, c => (Guid?)c.Id, c => c.Name),
                        style: "min-width:200px;", disabled: _tabs.Count == 0);
                    b.CloseElement();
                    b.OpenElement(42, "div");
                    b.AddAttribute(43, "class", "ae-cap mt-2");
                    b.AddAttribute(44, "style", "font-size:.78rem; opacity:.75;");
                    // The note is built from three pieces; the middle piece is empty outside
                    // MenuTabFree.
                    b.AddContent(45, "The items go to the tab's first free buttons");
                    b.AddContent(46, Mode == Modes.MenuTabFree ? " as free modifiers" : "");
                    b.AddContent(47, "; an item already on the tab is skipped.");
                    b.CloseElement();
                    break;

                // Same two-step pattern as the menu tabs, but the first select picks a modifier
                // template and OnTemplateChanged fills _tabs with its steps.
                case Modes.ModifierStep:
                    b.OpenElement(48, "div");
                    b.AddAttribute(49, "class", "d-flex flex-wrap");
                    b.AddAttribute(50, "style", "gap:12px;");
                    GuidSelect(b, 51, "Modifier template", _templateId,
                        EventCallback.Factory.Create<Guid?>(this, OnTemplateChanged),
                        Options(_modifierTemplates, t => (Guid?)t.modifier_template_id, t => t.modifier_template_name),
                        style: "min-width:200px;");
                    // Disabled until the picked template's steps are loaded.
                    GuidSelect(b, 52, "Step", _targetId,
                        EventCallback.Factory.Create<Guid?>(this, v => _targetId = v),
                        Options(_tabs, c => (Guid?)c.Id, c => c.Name),
                        style: "min-width:200px;", disabled: _tabs.Count == 0);
                    b.CloseElement();
                    b.OpenElement(53, "div");
                    b.AddAttribute(54, "class", "ae-cap mt-2");
                    b.AddAttribute(55, "style", "font-size:.78rem; opacity:.75;");
                    b.AddContent(56, "The items go to the step's first free buttons; an item already in the step is skipped.");
                    b.CloseElement();
                    break;
            }
        }

        // Shown under the pickers for any load or apply error.
        if (_error != null)
        {
            b.OpenComponent<ApiErrorAlert>(57);
            b.AddComponentParameter(58, "Error", _error);
            b.AddComponentParameter(59, "Dense", true);
            b.AddComponentParameter(60, "Class", "mt-2");
            b.CloseComponent();
        }
    }

    /// <summary>
    /// Cancel closes without a result; the primary button runs Apply and is only enabled while
    /// CanApply holds.
    /// </summary>
    private void RenderActions(RenderTreeBuilder b)
    {
        b.OpenComponent<MudButton>(0);
        b.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, "Cancel")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(3);
        b.AddComponentParameter(4, "Color", Color.Primary);
        b.AddComponentParameter(5, "Variant", Variant.Filled);
        b.AddComponentParameter(6, "Disabled", !CanApply);
        b.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
        // The label switches to "Working…" while Apply is waiting on the server.
        b.AddAttribute(8, "ChildContent", (RenderFragment)(c => c.AddContent(0, _busy ? "Working…" : ApplyText)));
        b.CloseComponent();
    }

    /// The name a select shows for a picked id: the ids come from the lists loaded above.
    private string? NameOf(Guid? id) => _printerGroups.FirstOrDefault(p => p.printer_group_id == id)?.printer_group_name
        ?? _modifierTemplates.FirstOrDefault(t => t.modifier_template_id == id)?.modifier_template_name
        ?? _departments.FirstOrDefault(d => d.department_id == id)?.department_name
        ?? _groups.FirstOrDefault(g => g.group_id == id)?.group_name
        ?? _taxes.FirstOrDefault(t => t.tax_id == id)?.tax_name
        ?? _menus.FirstOrDefault(m => m.menu_id == id)?.menu_name
        ?? _tabs.FirstOrDefault(t => t.Id == id).Name;

    /// An outlined, dense single select of optional ids.
    private void GuidSelect(RenderTreeBuilder b, int sequence, string label, Guid? value,
        EventCallback<Guid?> changed, RenderFragment items, string? placeholder = null, string? helper = null,
        bool clearable = false, string? style = null, bool? disabled = null)
    {
        // The region scopes the inner sequence numbers, so one helper can be called several times
        // in a branch without its 0 to 11 clashing with the caller's numbers.
        b.OpenRegion(sequence);
        b.OpenComponent<MudSelect<Guid?>>(0);
        b.AddComponentParameter(1, "Label", label);
        // Optional parameters are only passed when given, so MudSelect keeps its own defaults
        // otherwise.
        if (placeholder != null) b.AddComponentParameter(2, "Placeholder", placeholder);
        b.AddComponentParameter(3, "Variant", Variant.Outlined);
        b.AddComponentParameter(4, "Dense", true);
        if (clearable) b.AddComponentParameter(5, "Clearable", true);
        if (helper != null) b.AddComponentParameter(6, "HelperText", helper);
        if (style != null) b.AddComponentParameter(7, "Style", style);
        if (disabled.HasValue) b.AddComponentParameter(8, "Disabled", disabled.Value);
        b.AddComponentParameter(9, "Value", value);
        b.AddComponentParameter(10, "ValueChanged", changed);
        b.AddComponentParameter(10, "ToStringFunc", new Func<Guid?, string?>(NameOf));
        b.AddAttribute(11, "ChildContent", items);
        b.CloseComponent();
        b.CloseRegion();
    }

    /// One select item per entry, showing its text.
    private static RenderFragment Options<TItem, TValue>(IEnumerable<TItem> items, Func<TItem, TValue> value,
        Func<TItem, string?> text) => b =>
    {
        // Sequence 0 repeats for every item, which Blazor allows inside a loop; items render in
        // the order given.
        foreach (var item in items)
        {
            b.OpenComponent<MudSelectItem<TValue>>(0);
            // The value type comes from the value selector, so a nullable-id select casts its ids
            // to Guid? when building items.
            b.AddComponentParameter(1, "Value", value(item));
            b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, text(item))));
            b.CloseComponent();
        }
    };
}
