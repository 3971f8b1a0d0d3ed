/*
 * Edits one modifier step in a MudBlazor dialog. On initialisation it copies the step's fields
 * into private edit fields, and the controls render and change only those fields. OK runs Save,
 * which writes trimmed and clamped values back into the same Step object and closes the dialog
 * with that object as the result. Cancel never touches Step, so discarded edits vanish with the
 * component. Rendering is built by hand on a RenderTreeBuilder, with a live preview of the grid,
 * price rule and off-grid buttons above the controls.
 */
using JalsaLix.ApiContracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class ModifierStepEditDialog : ComponentBase
{
    /// <summary>
    /// Cascaded in by the surrounding dialog; the null-conditional calls make Save and Cancel do
    /// nothing when there is no dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    /// <summary>
    /// Save mutates this very instance and returns it, so the caller's object changes too; the
    /// default keeps OnInitialized from reading a null step.
    /// </summary>
    [Parameter] public ModifierStep_Api Step { get; set; } = new();

    /// <summary>
    /// Edit buffer for the step; these initialisers are overwritten in OnInitialized before the
    /// first render.
    /// </summary>
    private string _name = "", _descr = "";
    private bool _isActive = true, _printName, _goToNext = true, _addNoIfUnselected;
    private int _min, _max, _columns = 4, _rows = 4;
    private decimal? _fixedOne, _totalMin, _totalMax, _maxQty;
    private Guid? _imageId;

    protected override void OnInitialized()
    {
        var s = Step;
        _name = s.step_name;
        _isActive = s.step_is_active;
        _min = s.step_min_selected;
        _max = s.step_max_selected;
        // A stored grid size of zero or less falls back to 4, e.g. step_columns 0 shows as 4
        // columns.
        _columns = s.step_columns > 0 ? s.step_columns : 4;
        _rows = s.step_rows > 0 ? s.step_rows : 4;
        _printName = s.step_is_print_name;
        _goToNext = s.step_go_to_next_if_all;
        _descr = s.step_descr;
        _fixedOne = s.step_fixed_one_brutto;
        _totalMin = s.step_total_brutto_min;
        _totalMax = s.step_total_brutto_max;
        _maxQty = s.step_max_qty;
        _addNoIfUnselected = s.step_add_no_if_unselected;
        _imageId = s.step_image_id;
    }

    /// <summary>
    /// Counts buttons whose zero-based position lies beyond the grid being edited, e.g. with 4
    /// columns a button at posx 4 is off-grid; a null button list counts as 0. It reads the
    /// unclamped edit values, so it tracks what the user types.
    /// </summary>
    private int OffGrid => Step.step_buttons?.Count(b => b.button_posx >= _columns || b.button_posy >= _rows) ?? 0;

    /// <summary>
    /// Joins the set price constraints into one line; a min and max together become a range, either
    /// alone a one-sided bound, and nothing set yields an empty string, which hides the caption.
    /// </summary>
    private string PriceRule()
    {
        var parts = new List<string>();
        if (_fixedOne is { } one) parts.Add($"One price {MenuEditorShared.Money(one)} for the step");
        if (_totalMin is { } tmin && _totalMax is { } tmax) parts.Add($"Step total {MenuEditorShared.Money(tmin)} - {MenuEditorShared.Money(tmax)}");
        else if (_totalMin is { } tmin2) parts.Add($"Step total at least {MenuEditorShared.Money(tmin2)}");
        else if (_totalMax is { } tmax2) parts.Add($"Step total at most {MenuEditorShared.Money(tmax2)}");
        // The format drops trailing zeros, e.g. 2.500 shows as "2.5".
        if (_maxQty is { } mq) parts.Add($"Max qty {mq:0.###}");
        return string.Join(" · ", parts);
    }

    private void Save()
    {
        // Same test that disables the OK button; a blank name leaves the dialog open and Step
        // unchanged.
        if (string.IsNullOrWhiteSpace(_name)) return;

        var s = Step;
        s.step_name = _name.Trim();
        s.step_is_active = _isActive;
        // Negative selection counts are saved as 0.
        s.step_min_selected = _min < 0 ? 0 : _min;
        s.step_max_selected = _max < 0 ? 0 : _max;
        // Grid size is saved as at least 1, whereas loading substitutes 4 for values below 1.
        s.step_columns = _columns < 1 ? 1 : _columns;
        s.step_rows = _rows < 1 ? 1 : _rows;
        s.step_is_print_name = _printName;
        s.step_go_to_next_if_all = _goToNext;
        // A blank or whitespace description is stored as null rather than an empty string.
        s.step_descr = string.IsNullOrWhiteSpace(_descr) ? null : _descr.Trim();
        s.step_fixed_one_brutto = _fixedOne;
        s.step_total_brutto_min = _totalMin;
        s.step_total_brutto_max = _totalMax;
        s.step_max_qty = _maxQty;
        s.step_add_no_if_unselected = _addNoIfUnselected;
        s.step_image_id = _imageId;
        // The result payload is the edited Step instance itself.
        MudDialog?.Close(DialogResult.Ok(s));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        // Content and actions are passed as render fragments, so both are rebuilt from the current
        // edit fields on every render.
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)BuildContent);
        builder.AddComponentParameter(2, "DialogActions", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder b)
    {
        // Preview: grid occupancy, header, price rule and off-grid warning
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "mse-preview d-flex align-center mb-2");
        b.AddAttribute(2, "style", "gap:14px; padding:8px; border-radius:6px; background:var(--mud-palette-background-gray);");

        // The preview caps each dimension at 12 cells, e.g. 20 columns draws 12, while the
        // off-grid count still uses the full 20.
        var cols = Math.Clamp(_columns, 1, 12);
        var rows = Math.Clamp(_rows, 1, 12);
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "mse-grid");
        b.AddAttribute(5, "style", $"display:grid; grid-template-columns:repeat({cols}, 10px); gap:2px; flex:0 0 auto;");
        for (var i = 0; i < cols * rows; i++)
        {
            // Cells are laid out row by row: with 4 columns, cell 5 is column 1, row 1.
            int cx = i % cols, cy = i / cols;
            // A cell is filled when any button sits exactly on it; buttons outside the drawn area
            // are not shown here.
            var used = Step.step_buttons?.Any(btn => btn.button_posx == cx && btn.button_posy == cy) ?? false;
            b.OpenElement(6, "div");
            b.AddAttribute(7, "style", $"width:10px; height:8px; border-radius:1px; background:{(used ? "var(--mud-palette-primary)" : "var(--mud-palette-lines-default)")};");
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(8, "div");
        b.AddAttribute(9, "class", "flex-grow-1");
        b.AddAttribute(10, "style", "min-width:0;");

        b.OpenComponent<MudText>(11);
        b.AddComponentParameter(12, "Typo", Typo.subtitle2);
        b.AddComponentParameter(13, "Class", "mse-header");
        // Header text is built from the current name and selection limits, so it follows edits
        // live.
        b.AddComponentParameter(14, "ChildContent", (RenderFragment)(t => t.AddContent(0, MenuEditorShared.StepHeader(_name, _min, _max))));
        b.CloseComponent();

        var rule = PriceRule();
        if (!string.IsNullOrEmpty(rule))
        {
            b.OpenComponent<MudText>(15);
            b.AddComponentParameter(16, "Typo", Typo.caption);
            b.AddComponentParameter(17, "Style", "display:block; opacity:.75;");
            b.AddComponentParameter(18, "ChildContent", (RenderFragment)(t => t.AddContent(0, rule)));
            b.CloseComponent();
        }

        // Captured once so the warning text and its condition use the same count.
        var offGrid = OffGrid;
        if (offGrid > 0)
        {
            b.OpenComponent<MudText>(19);
            b.AddComponentParameter(20, "Typo", Typo.caption);
            b.AddComponentParameter(21, "Color", Color.Warning);
            b.AddComponentParameter(22, "Class", "mse-offgrid");
            b.AddComponentParameter(23, "Style", "display:block;");
            b.AddComponentParameter(24, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(0, offGrid);
                t.AddContent(1, " button");
                // Singular and plural wording: 1 gives "1 button falls outside 4 x 4", 3 gives "3
                // buttons fall outside 4 x 4".
                t.AddContent(2, offGrid == 1 ? " falls" : "s fall");
                t.AddContent(3, " outside ");
                t.AddContent(4, _columns);
                t.AddContent(5, " x ");
                t.AddContent(6, _rows);
                t.AddContent(7, " — the till won't show ");
                t.AddContent(8, offGrid == 1 ? "it" : "them");
            }));
            b.CloseComponent();
        }
        b.CloseElement();
        b.CloseElement();

        // Name and active flag
        b.OpenElement(25, "div");
        b.AddAttribute(26, "class", "d-flex align-center");
        b.AddAttribute(27, "style", "gap:12px;");
        b.OpenComponent<MudTextField<string>>(28);
        b.AddComponentParameter(29, "Label", "Step name");
        b.AddComponentParameter(30, "Required", true);
        b.AddComponentParameter(31, "RequiredError", "Step name is required");
        // Immediate updates the name on each keystroke, so the OK button's disabled state and the
        // header keep up while typing.
        b.AddComponentParameter(32, "Immediate", true);
        b.AddComponentParameter(33, "Class", "flex-grow-1 mb-2");
        b.AddComponentParameter(34, "Value", _name);
        // The callback is bound to this component, so after each change the component re-renders
        // and the preview reflects the new value.
        b.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _name = v));
        b.CloseComponent();
        CheckBox(b, 36, "Active", _isActive, v => _isActive = v, Color.Primary);
        b.CloseElement();

        // Selections
        Heading(b, 37, "Selections", "mb-1");
        b.OpenElement(38, "div");
        b.AddAttribute(39, "class", "d-flex flex-wrap");
        b.AddAttribute(40, "style", "gap:12px;");
        // The number passed here is the outer sequence number; the helper opens a region so its
        // own inner numbers start again at 0.
        NumberField(b, 41, "Min", 0, "max-width:120px;", "0 = no minimum", _min, v => _min = v);
        NumberField(b, 42, "Max", 0, "max-width:120px;", "0 = unlimited", _max, v => _max = v);
        b.CloseElement();

        // Grid
        Heading(b, 43, "Grid", "mt-2 mb-1");
        b.OpenElement(44, "div");
        b.AddAttribute(45, "class", "d-flex flex-wrap");
        b.AddAttribute(46, "style", "gap:12px;");
        NumberField(b, 47, "Columns", 1, "max-width:120px;", null, _columns, v => _columns = v);
        NumberField(b, 48, "Rows", 1, "max-width:120px;", null, _rows, v => _rows = v);
        b.CloseElement();

        Divider(b, 49);
        CheckBox(b, 50, "Print the step name on the receipt", _printName, v => _printName = v);
        CheckBox(b, 51, "Go to the next step when the max is selected", _goToNext, v => _goToNext = v);

        // Advanced pricing
        Divider(b, 52);
        Heading(b, 53, "Advanced pricing & constraints", "mb-1");
        b.OpenComponent<MudTextField<string>>(54);
        b.AddComponentParameter(55, "Label", "Description (optional)");
        b.AddComponentParameter(56, "Margin", Margin.Dense);
        b.AddComponentParameter(57, "Class", "mb-1");
        b.AddComponentParameter(58, "Value", _descr);
        b.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _descr = v));
        b.CloseComponent();

        b.OpenElement(60, "div");
        b.AddAttribute(61, "class", "d-flex flex-wrap");
        b.AddAttribute(62, "style", "gap:12px;");
        // The cast makes T infer as decimal?, matching the nullable price fields; an int literal
        // would pick the wrong type.
        NumberField(b, 63, "Fixed one price", (decimal?)0m, "max-width:150px;", "One flat price for the step", _fixedOne, v => _fixedOne = v);
        NumberField(b, 64, "Max qty", (decimal?)0m, "max-width:130px;", null, _maxQty, v => _maxQty = v);
        b.CloseElement();

        b.OpenElement(65, "div");
        b.AddAttribute(66, "class", "d-flex flex-wrap");
        b.AddAttribute(67, "style", "gap:12px;");
        NumberField(b, 68, "Total price min", (decimal?)0m, "max-width:150px;", null, _totalMin, v => _totalMin = v);
        NumberField(b, 69, "Total price max", (decimal?)0m, "max-width:150px;", null, _totalMax, v => _totalMax = v);
        b.CloseElement();

        CheckBox(b, 70, "Print 'No …' for an unselected default item", _addNoIfUnselected, v => _addNoIfUnselected = v);

        // Image
        b.OpenElement(71, "div");
        b.AddAttribute(72, "class", "d-flex align-center mt-1");
        b.AddAttribute(73, "style", "gap:8px;");
        b.OpenComponent<MudText>(74);
        b.AddComponentParameter(75, "Typo", Typo.caption);
        b.AddComponentParameter(76, "Style", "opacity:.7; min-width:56px;");
        b.AddComponentParameter(77, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Image")));
        b.CloseComponent();
        b.OpenComponent<ImagePicker>(78);
        b.AddComponentParameter(79, "ImageId", _imageId);
        b.AddComponentParameter(80, "ImageIdChanged", EventCallback.Factory.Create<Guid?>(this, v => _imageId = v));
        b.CloseComponent();
        b.CloseElement();
    }

    private void BuildActions(RenderTreeBuilder b)
    {
        b.OpenComponent<MudButton>(0);
        // Cancel closes the dialog without writing anything into Step.
        b.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog?.Cancel()));
        b.AddComponentParameter(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Cancel")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(3);
        b.AddComponentParameter(4, "Color", Color.Primary);
        b.AddComponentParameter(5, "Variant", Variant.Filled);
        // Same blank-name test as Save, so OK can't be pressed without a name.
        b.AddComponentParameter(6, "Disabled", string.IsNullOrWhiteSpace(_name));
        b.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        b.AddComponentParameter(8, "ChildContent", (RenderFragment)(t => t.AddContent(0, "OK")));
        b.CloseComponent();
    }

    /// <summary>
    /// Each helper wraps its output in a region keyed by seq, which gives it a private sequence
    /// space so repeated calls with fixed inner numbers don't clash in diffing.
    /// </summary>
    private static void Heading(RenderTreeBuilder b, int seq, string text, string cls)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.subtitle2);
        b.AddComponentParameter(2, "Class", cls);
        b.AddComponentParameter(3, "ChildContent", (RenderFragment)(t => t.AddContent(0, text)));
        b.CloseComponent();
        b.CloseRegion();
    }

    private static void Divider(RenderTreeBuilder b, int seq)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudDivider>(0);
        b.AddComponentParameter(1, "Class", "my-2");
        b.CloseComponent();
        b.CloseRegion();
    }

    private void CheckBox(RenderTreeBuilder b, int seq, string label, bool value, Action<bool> changed, Color? color = null)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudCheckBox<bool>>(0);
        // Without a colour the parameter is omitted and the checkbox keeps its default colour.
        if (color is { } c) b.AddComponentParameter(1, "Color", c);
        b.AddComponentParameter(2, "Dense", true);
        b.AddComponentParameter(3, "Label", label);
        b.AddComponentParameter(4, "Value", value);
        b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, changed));
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>
    /// Generic so one helper serves both the int counts and the decimal? price fields; T is
    /// inferred from min and value, which must agree.
    /// </summary>
    private void NumberField<T>(RenderTreeBuilder b, int seq, string label, T min, string style, string? helperText, T value, Action<T> changed)
    {
        b.OpenRegion(seq);
        b.OpenComponent<AppNumericField<T>>(0);
        b.AddComponentParameter(1, "Immediate", true);
        b.AddComponentParameter(2, "Label", label);
        b.AddComponentParameter(3, "Min", min);
        b.AddComponentParameter(4, "Margin", Margin.Dense);
        b.AddComponentParameter(5, "Style", style);
        // Helper text is only set when given, so fields without it get no helper line.
        if (helperText != null) b.AddComponentParameter(6, "HelperText", helperText);
        b.AddComponentParameter(7, "Value", value);
        b.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create(this, changed));
        b.CloseComponent();
        b.CloseRegion();
    }
}
