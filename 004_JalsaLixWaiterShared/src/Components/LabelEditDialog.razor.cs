/*
 * Edits, creates or duplicates a label through JalsaLixApi inside a MudBlazor dialog.
 * OnInitializedAsync copies the incoming label into private fields, loads label groups, printer
 * groups and restaurant defaults, and may prefill the PLU. BuildRenderTree draws the form by hand;
 * each input writes back into a field through ValueChanged, and the preview, validation and Save
 * button read those same fields on the next render. Save builds a fresh Label_Api from the fields,
 * calls update or create depending on IsEdit, and closes the dialog with Ok(true) on success or
 * shows the error and stays open.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class LabelEditDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by the dialog host; Save closes through it on success and the Cancel button cancels
    /// through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// The label to edit, or null to create a new one.
    /// </summary>
    [Parameter] public Label_Api? Label { get; set; }

    /// <summary>Create from the label as a starting point - the original is untouched.</summary>
    [Parameter] public bool Duplicate { get; set; }

    /// <summary>A duplicate counts as new even though it carries the original's id.</summary>
    bool IsEdit => !Duplicate && Label is not null && Label.label_id != Guid.Empty;

    /// <summary>
    /// Working copies of the label's values; inputs write only to these, so the incoming Label
    /// object is never modified.
    /// </summary>
    private Guid? _imageId;
    /// <summary>
    /// Stays null unless the defaults call succeeds; it drives the PLU prefill and whether the Next
    /// button appears.
    /// </summary>
    private RestaurantDefaults_Api? _defaults;
    private string? _name;
    private int? _plu;
    private string? _receiptName;
    private bool _openText;
    private string? _kitchenName;
    private string? _buttonText;
    private Guid? _groupId;
    /// <summary>
    /// While true, the save button is disabled and reads "Saving…", which blocks a second submit
    /// during the request.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set by a failed save and shown in ApiErrorAlert at the bottom of the form; cleared when the
    /// next save starts.
    /// </summary>
    private string? _error;

    /// <summary>
    /// New labels start active; OnInitializedAsync overrides this when a label is passed in.
    /// </summary>
    private bool _isActive = true;
    /// <summary>
    /// The multi-select replaces this collection wholesale through SelectedValuesChanged, so code
    /// reads it as a set of ids rather than assuming a concrete type.
    /// </summary>
    private IReadOnlyCollection<Guid> _printerGroupIds = new HashSet<Guid>();
    private List<LabelGroup_Api> _groups = new();
    private List<PrinterGroup_Api> _printerGroups = new();

    /// <summary>
    /// Fills the fields first, then loads the lookup lists, so the first render after loading shows
    /// both the values and the options to pick from.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (Label is not null)
        {
            _name = Label.label_name;
            // An edit keeps the stored flag; a label passed in with an empty id and no Duplicate
            // flag starts active; a duplicate is reset to the original's flag a few lines below.
            _isActive = IsEdit ? Label.label_is_active : true;
            _plu = Label.label_plu;
            _receiptName = Label.label_receiptname;
            _openText = Label.label_is_open_name;
            _kitchenName = Label.label_kitchen_name;
            _buttonText = Label.label_button_text;
            // An empty Guid counts as no group, so the report group select shows blank and Save
            // stays disabled until a group is picked.
            _groupId = Label.label_group_id is { } g && g != Guid.Empty ? g : null;
            
            _imageId = Label.label_image_id;
            // Duplicate: keep the original's active state, but not its PLU.
            if (Duplicate) { _plu = null; _isActive = Label.label_is_active; }
        }

        // Each list is fetched as one request of up to 1000 items sorted by name; only that single
        // page is loaded.
        var req = new EntityListRequest_Api { SortBy = "labelgroup_name", PageSize = 1000 };
        var pgReq = new EntityListRequest_Api { SortBy = "printer_group_name", PageSize = 1000 };

        // Defaults first, then the group
        var defTask = Api.GetRestaurantDefaultsAsync();
        // The defaults request is already running, so it overlaps with these two awaited calls; a
        // failed group call leaves its list empty with no error shown.
        var res = await Api.GetLabelGroupsAsync(req);
        if (res.Success && res.Value?.Items is { } items)
            _groups = items;
        var pgRes = await Api.GetPrinterGroupsAsync(pgReq);
        if (pgRes.Success && pgRes.Value?.Items is { } pgItems)
            _printerGroups = pgItems;
        // Copied into a new set so later selections never touch the incoming label's list; a null
        // list becomes empty. A duplicate keeps the original's printer groups.
        if (Label is not null)
                _printerGroupIds = new HashSet<Guid>(Label.label_printer_group_ids ?? new List<Guid>());

        // Defaults are used only when the call succeeded, the result is not an error and it
        // carries an Item. The prefill that follows applies only to new or duplicate labels whose
        // PLU is still null; e.g. duplicating PLU 12 with next_label_plu 40 and incremental
        // numbering on shows 40.
        var defRes = await defTask;
        if (defRes.Success && defRes.Value is { IsError: false } d && d.Item is { } def)
            _defaults = def;

        // Numbered sequentially: offer the next one - but never stamp it ahead of a save.
        if (!IsEdit && _plu is null && _defaults is { label_plu_incremental: true, next_label_plu: { } next })
            _plu = next;
    }
    
    /// <summary>Names of the selected printer groups.</summary>
    private IReadOnlyList<string> PrinterGroupNames()
    {
        // Feeds the preview. Names come out in _printerGroups order, not selection order; selected
        // ids without a loaded group are dropped, and null names become "".
        var ids = _printerGroupIds?.ToHashSet() ?? new HashSet<Guid>();
        return _printerGroups.Where(p => ids.Contains(p.printer_group_id)).Select(p => p.printer_group_name ?? "").ToList();
    }
    
    /// <summary>Readable "Printer groups" box value - names join with the separator.</summary>
    private string PrinterGroupsText()
    {
        // Same filter as PrinterGroupNames, joined with ", "; e.g. selected "Bar" and "Kitchen"
        // give "Bar, Kitchen". string.Join writes a null name as empty.
        var ids = _printerGroupIds?.ToHashSet() ?? new HashSet<Guid>();
        var names = _printerGroups.Where(p => ids.Contains(p.printer_group_id)).Select(p => p.printer_group_name);
        return string.Join(", ", names);
    }

    private async Task Save()
    {
        // Clearing the error and forcing a render before the await makes the disabled "Saving…"
        // button visible while the request runs.
        _error = null;
        _busy = true;
        StateHasChanged();
        try
        {
            // Every value comes from the fields. A new label or a duplicate sends Guid.Empty as
            // its id; text fields are trimmed, so whitespace-only input is sent as "" rather than
            // null.
            var dto = new Label_Api
            {
                label_id = IsEdit && Label is not null ? Label.label_id : Guid.Empty,
                label_name = _name?.Trim(),
                label_plu = _plu,
                label_is_open_name = _openText,
                label_receiptname = _receiptName?.Trim(),
                label_is_active = _isActive,
                label_group_id = _groupId,
                label_printer_group_ids = _printerGroupIds?.ToList() ?? Enumerable.Empty<Guid>().ToList(),
                    label_kitchen_name = _kitchenName?.Trim(),
                    label_button_text = _buttonText?.Trim(),
                    label_image_id = _imageId,
                    label_image_set = true
            };
            // IsEdit picks the call, so a duplicate always goes through create even though Label
            // carries an id.
            var result = IsEdit
                ? await Api.UpdateLabelAsync(dto)
                : await Api.CreateLabelAsync(dto);
            // Success needs both a successful call and a result without IsError. Otherwise the
            // message is the server's Message, then the call's Error, then a generic text. If the
            // call throws, finally still clears _busy and the exception propagates with no error
            // set.
            if (result.Success && result.Value is { IsError: false })
                MudDialog.Close(DialogResult.Ok(true));
            else
                _error = result.Value?.Message ?? result.Error
                    ?? (IsEdit ? "Couldn't save the label." : "Couldn't create the label.");
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Sequence numbers are fixed literals that Blazor's diffing relies on, so each must stay tied
    /// to its position; content uses 2–130 and actions start at 131.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(131, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // Preview of the item as it will appear
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-3");
        builder.OpenComponent<ArticlePreview>(4);
        // The preview receives the current field values and redraws after each input change.
        builder.AddComponentParameter(5, "Name", _name);
        builder.AddComponentParameter(6, "DisplayName", _buttonText);
        builder.AddComponentParameter(7, "ReceiptName", _receiptName);
        builder.AddComponentParameter(8, "KitchenName", _kitchenName);
        builder.AddComponentParameter(9, "ImageId", _imageId);
        builder.AddComponentParameter(10, "IsActive", _isActive);
        builder.AddComponentParameter(11, "OpenText", _openText);
        builder.AddComponentParameter(12, "PrinterGroups", PrinterGroupNames());
        builder.CloseComponent();
        builder.CloseElement();

        // Name and active flag
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "d-flex align-center");
        builder.AddAttribute(16, "style", "gap:12px;");
        builder.OpenComponent<MudTextField<string>>(17);
        builder.AddComponentParameter(18, "Label", "Name");
        builder.AddComponentParameter(19, "Required", true);
        builder.AddComponentParameter(20, "RequiredError", "Name is required");
        // Immediate updates _name on every keystroke, so the Save button's enabled state and the
        // preview follow typing.
        builder.AddComponentParameter(21, "Immediate", true);
        builder.AddComponentParameter(22, "Class", "flex-grow-1 mb-2");
        builder.AddComponentParameter(23, "Value", _name);
        // Callbacks created with this re-render the dialog after each change, which is what keeps
        // preview and validation current.
        builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _name = v));
        builder.CloseComponent();
        builder.OpenComponent<MudCheckBox<bool>>(26);
        builder.AddComponentParameter(27, "Color", Color.Primary);
        builder.AddComponentParameter(28, "Dense", true);
        builder.AddComponentParameter(29, "Label", "Active");
        builder.AddComponentParameter(30, "Value", _isActive);
        builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _isActive = v));
        builder.CloseComponent();
        builder.CloseElement();

        // Report group
        builder.OpenComponent<MudSelect<Guid?>>(33);
        builder.AddComponentParameter(34, "Label", "Report group");
        builder.AddComponentParameter(35, "Clearable", true);
        builder.AddComponentParameter(36, "Required", true);
        builder.AddComponentParameter(37, "RequiredError", "Must be set!");
        // The red error state shows only when editing with no group; for a new label a missing
        // group just disables Save.
        builder.AddComponentParameter(38, "Error", IsEdit && _groupId is null);
        builder.AddComponentParameter(39, "ErrorText", "Must be set!");
        builder.AddComponentParameter(40, "Margin", Margin.Dense);
        builder.AddComponentParameter(41, "Dense", true);
        builder.AddComponentParameter(42, "Class", "mb-2");
        builder.AddComponentParameter(43, "Value", _groupId);
        builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => _groupId = v));
        builder.AddAttribute(45, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var group in _groups)
            {
                items.OpenComponent<MudSelectItem<Guid?>>(46);
                // Cast to Guid? so the item type matches MudSelect<Guid?>.
                items.AddComponentParameter(47, "Value", (Guid?)group.labelgroup_id);
                items.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, group.labelgroup_name)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // Printer groups
        builder.OpenComponent<MudSelect<Guid>>(51);
        builder.AddComponentParameter(52, "MultiSelection", true);
        builder.AddComponentParameter(53, "Label", "Printer groups");
        builder.AddComponentParameter(54, "Dense", true);
        builder.AddComponentParameter(55, "Class", "mb-2");
        // Ignores the texts MudSelect passes in and rebuilds the display from the selected ids and
        // loaded names.
        builder.AddComponentParameter(56, "MultiSelectionTextFunc", new Func<IReadOnlyList<string>, string>(_ => PrinterGroupsText()));
        builder.AddComponentParameter(57, "SelectedValues", _printerGroupIds);
        builder.AddComponentParameter(58, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<Guid>>(this, v => _printerGroupIds = v));
        builder.AddAttribute(59, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var pg in _printerGroups)
            {
                items.OpenComponent<MudSelectItem<Guid>>(60);
                items.AddComponentParameter(61, "Value", pg.printer_group_id);
                items.AddAttribute(62, "ChildContent", (RenderFragment)(text => text.AddContent(63, pg.printer_group_name)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // PLU with the "Next" shortcut
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "d-flex align-start");
        builder.AddAttribute(67, "style", "gap:8px;");
        builder.OpenComponent<AppNumericField<int?>>(68);
        builder.AddComponentParameter(69, "Label", "PLU");
        builder.AddComponentParameter(70, "Margin", Margin.Dense);
        builder.AddComponentParameter(71, "Class", "mb-2 flex-grow-1");
        // The hint is shown only for a new label or a duplicate.
        builder.AddComponentParameter(72, "HelperText", IsEdit ? null : "Leave blank to auto-assign");
        builder.AddComponentParameter(73, "Value", _plu);
        builder.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => _plu = v));
        builder.CloseComponent();
        // The button appears whenever defaults carry next_label_plu, even when editing or when
        // numbering is not incremental; e.g. with next 40, clicking replaces PLU 12 with 40.
        if (_defaults?.next_label_plu is { } next)
        {
            builder.OpenComponent<MudButton>(75);
            builder.AddComponentParameter(76, "Variant", Variant.Text);
            builder.AddComponentParameter(77, "Size", Size.Small);
            builder.AddComponentParameter(78, "Class", "mt-3");
            builder.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _plu = next));
            builder.AddAttribute(80, "ChildContent", (RenderFragment)(text => text.AddContent(81, "Next")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Image
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "d-flex align-center mb-2");
        builder.AddAttribute(85, "style", "gap:8px;");
        builder.OpenComponent<MudText>(86);
        builder.AddComponentParameter(87, "Typo", Typo.caption);
        builder.AddComponentParameter(88, "Style", "opacity:.7; min-width:56px;");
        builder.AddAttribute(89, "ChildContent", (RenderFragment)(text => text.AddContent(90, "Image")));
        builder.CloseComponent();
        builder.OpenComponent<ImagePicker>(92);
        builder.AddComponentParameter(93, "ImageId", _imageId);
        builder.AddComponentParameter(94, "ImageIdChanged", EventCallback.Factory.Create<Guid?>(this, v => _imageId = v));
        builder.CloseComponent();
        builder.CloseElement();

        // Receipt text and open-text flag
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "d-flex align-center");
        builder.AddAttribute(98, "style", "gap:8px;");
        builder.OpenComponent<MudTextField<string>>(99);
        builder.AddComponentParameter(100, "Label", "Receipt text");
        builder.AddComponentParameter(101, "Margin", Margin.Dense);
        builder.AddComponentParameter(102, "Class", "flex-grow-1 mb-2");
        builder.AddComponentParameter(103, "Value", _receiptName);
        builder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _receiptName = v));
        builder.CloseComponent();
        builder.OpenComponent<MudCheckBox<bool>>(106);
        builder.AddComponentParameter(107, "Color", Color.Primary);
        builder.AddComponentParameter(108, "Dense", true);
        builder.AddComponentParameter(109, "Label", "Open text");
        builder.AddComponentParameter(110, "Value", _openText);
        builder.AddComponentParameter(111, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _openText = v));
        builder.CloseComponent();
        builder.CloseElement();

        // Kitchen and button texts
        builder.OpenComponent<MudTextField<string>>(113);
        builder.AddComponentParameter(114, "Label", "Kitchen name");
        builder.AddComponentParameter(115, "Margin", Margin.Dense);
        builder.AddComponentParameter(116, "Class", "mb-2");
        // The hint shows only while the kitchen name is blank or whitespace and disappears once
        // text is typed.
        builder.AddComponentParameter(117, "HelperText", string.IsNullOrWhiteSpace(_kitchenName) ? "Blank: the kitchen prints the receipt text" : null);
        builder.AddComponentParameter(118, "Value", _kitchenName);
        builder.AddComponentParameter(119, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _kitchenName = v));
        builder.CloseComponent();
        builder.OpenComponent<MudTextField<string>>(121);
        builder.AddComponentParameter(122, "Label", "Button text");
        builder.AddComponentParameter(123, "Margin", Margin.Dense);
        builder.AddComponentParameter(124, "Class", "mb-2");
        builder.AddComponentParameter(125, "Value", _buttonText);
        builder.AddComponentParameter(126, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _buttonText = v));
        builder.CloseComponent();

        // Appears only after a failed save, since _error is set only there.
        if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(127);
            builder.AddComponentParameter(128, "Error", _error);
            builder.AddComponentParameter(129, "Dense", true);
            builder.AddComponentParameter(130, "Class", "mt-2");
            builder.CloseComponent();
        }
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(132);
        // Cancel closes without a result and discards the field values.
        builder.AddComponentParameter(133, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        builder.AddAttribute(134, "ChildContent", (RenderFragment)(text => text.AddContent(135, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(137);
        builder.AddComponentParameter(138, "Color", Color.Primary);
        builder.AddComponentParameter(139, "Variant", Variant.Filled);
        // Disabled while the name is blank or whitespace, no report group is chosen, or a save is
        // running; e.g. a name of "  " keeps it disabled.
        builder.AddComponentParameter(140, "Disabled", string.IsNullOrWhiteSpace(_name) || _groupId is null || _busy);
        builder.AddComponentParameter(141, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // Shows "Saving…" during a request, otherwise "Save" when editing and "Create" for new and
        // duplicate labels.
        builder.AddAttribute(142, "ChildContent", (RenderFragment)(text => text.AddContent(143, _busy ? "Saving…" : IsEdit ? "Save" : "Create")));
        builder.CloseComponent();
    }
}
