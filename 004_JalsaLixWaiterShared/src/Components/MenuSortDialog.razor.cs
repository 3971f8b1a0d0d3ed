/*
 * Builds a sort-options dialog by writing the MudBlazor dialog's render tree in code, with the
 * body and the action buttons supplied as two render fragments. A top radio pair switches _all
 * between the current item and all items, and every re-render shows a different body for each
 * choice. Radios and checkboxes write straight into private fields through their ValueChanged
 * callbacks. Apply packs those fields into a Choice and closes the dialog with an Ok result, while
 * Cancel closes it without one. The helper methods open regions so each can number its own frames
 * from zero.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Sort settings for one menu level (the tabs, or one tab's buttons, or every tab's buttons).
/// Names the current selection in the first toggle so a sub-menu isn't sorted blind. On a paged level
/// it also offers this page only / every page (the choice result's AllPages flag).
/// </summary>
public class MenuSortDialog : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to each plain HTML element built here, so all of them carry
    /// the same marker.
    /// </summary>
    private const string ScopeId = "b-7bqqunfruk";

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] public string Single { get; set; } = "tab";
    [Parameter] public string Plural { get; set; } = "tabs";
    [Parameter] public string? CurrentName { get; set; }
    [Parameter] public int Count { get; set; }

    /// <summary>Page count for a paged level (the per-tab buttons); null for a single-page level.</summary>
    [Parameter] public int? Pages { get; set; }

    /// <summary>Current page index, only meaningful when Pages &gt; 1.</summary>
    [Parameter] public int? CurrentPage { get; set; }

    /// <summary>
    /// True when the top radio selects every item instead of the current one, and this picks which
    /// body BuildContent draws.
    /// </summary>
    private bool _all;
    /// <summary>
    /// Only shown and changed when Pages &gt; 1 and CurrentPage is set, and it is only read in the
    /// non-all branch of Apply.
    /// </summary>
    private bool _allPages;
    private bool _sortTabs;
    private bool _sortButtons;
    /// <summary>
    /// Used both by the current-level direction row and by the all-level buttons row, so switching
    /// scope keeps the chosen direction.
    /// </summary>
    private bool _buttonsAsc = true;
    private bool _tabsAsc = true;

    private void Apply()
    {
        // In all mode a null direction means that part is not sorted, and AllPages is forced to
        // true. In current mode TabsAsc is always null and ButtonsAsc always has a value.
        var result = _all
           ? new Choice(true, _sortTabs ? _tabsAsc : null, _sortButtons ? _buttonsAsc : null, true)
           : new Choice(false, null, _buttonsAsc, _allPages);
        MudDialog.Close(DialogResult.Ok(result));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)BuildContent);
        builder.AddComponentParameter(2, "DialogActions", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// The body layout depends on _all, and each ValueChanged callback triggers a re-render that
    /// redraws it.
    /// </summary>
    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudRadioGroup<bool>>(0);
        builder.AddComponentParameter(1, "Class", "msd-scope");
        builder.AddComponentParameter(2, "Value", _all);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _all = value));
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(scope =>
        {
            AddRadio(scope, 0, false, ScopeLabel($"Current {Single}", CurrentName));
            // For example, Count 1 with Single "tab" reads "1 tab", and Count 4 reads "4 tabs".
            AddRadio(scope, 1, true, ScopeLabel($"All {Plural}", $"{Count} {Single}{(Count == 1 ? "" : "s")}"));
        }));
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "msd-box");
        builder.AddAttribute(7, ScopeId);

        if (!_all)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "msd-row");
            builder.AddAttribute(10, ScopeId);
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "msd-lbl");
            builder.AddAttribute(13, ScopeId);
            builder.AddContent(14, "Sort buttons by name");
            builder.CloseElement();
            // Passing null leaves Disabled unset, so this direction group is always usable.
            AddDirectionGroup(builder, 15, _buttonsAsc, value => _buttonsAsc = value, null);
            builder.CloseElement();

            // A lifted comparison with a null Pages is false, so the page-scope choice is hidden
            // unless both values are present and there is more than one page.
            if (Pages > 1 && CurrentPage is int page)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "msd-row");
                builder.AddAttribute(18, ScopeId);
                builder.OpenComponent<MudRadioGroup<bool>>(19);
                builder.AddComponentParameter(20, "Value", _allPages);
                builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _allPages = value));
                builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(pages =>
                {
                    // CurrentPage is zero-based, so page 0 out of 3 shows "This page only (#1)"
                    // and "Every page (3)".
                    AddRadio(pages, 0, false, Text($"This page only (#{page + 1})"));
                    AddRadio(pages, 1, true, Text($"Every page ({Pages})"));
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            // Sequence numbers 23 and 24 open separate regions, so the frames inside the two rows
            // can't collide.
            AddCheckRow(builder, 23, $"Sort {Plural} by name",
                _sortTabs, value => _sortTabs = value, _tabsAsc, value => _tabsAsc = value);
            AddCheckRow(builder, 24, $"Sort every {Single}'s buttons by name",
                _sortButtons, value => _sortButtons = value, _buttonsAsc, value => _buttonsAsc = value);
        }

        builder.OpenComponent<MudText>(25);
        builder.AddComponentParameter(26, "Typo", Typo.caption);
        builder.AddComponentParameter(27, "Class", "msd-note");
        builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(note =>
        {
            note.AddContent(0, "Buttons move to the top-left in name order, row by row");
            // The extra remark only appears for paged levels, meaning whenever Pages has any
            // value, even 1.
            note.AddContent(1, Pages.HasValue ? " (a wide button keeps its size where it fits)" : "");
            note.AddContent(2, ". Nothing is saved until you press Save.");
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        builder.AddComponentParameter(2, "ChildContent", Text("Cancel"));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        // In all mode, sorting with neither box ticked would produce a Choice with both directions
        // null, so the button stays disabled until one box is ticked.
        builder.AddComponentParameter(6, "Disabled", _all && !_sortTabs && !_sortButtons);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
        builder.AddComponentParameter(8, "ChildContent", Text("Sort"));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws one checkbox and its direction radios. The radios are disabled while the box is
    /// unticked, so a direction can only be changed for a part that will be sorted.
    /// </summary>
    private void AddCheckRow(RenderTreeBuilder builder, int sequence, string label,
        bool check, Action<bool> setCheck, bool ascending, Action<bool> setAscending)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "msd-row");
        builder.AddAttribute(2, ScopeId);
        builder.OpenComponent<MudCheckBox<bool>>(3);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "Label", label);
        builder.AddComponentParameter(6, "Value", check);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create(this, setCheck));
        builder.CloseComponent();
        AddDirectionGroup(builder, 8, ascending, setAscending, !check);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddDirectionGroup(RenderTreeBuilder builder, int sequence, bool ascending, Action<bool> setAscending, bool? disabled)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudRadioGroup<bool>>(0);
        // The Disabled parameter is only sent when a value is given, which leaves the radio
        // group's own default in place otherwise.
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(1, "Disabled", disabled.Value);
        }
        builder.AddComponentParameter(2, "Value", ascending);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create(this, setAscending));
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(group =>
        {
            AddRadio(group, 0, true, Text("A-Z"));
            AddRadio(group, 1, false, Text("Z-A"));
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each radio sits in its own region, so callers can number it 0 or 1 inside any parent
    /// fragment.
    /// </summary>
    private static void AddRadio(RenderTreeBuilder builder, int sequence, bool value, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudRadio<bool>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A null sub still renders an empty pair of brackets, because string concatenation treats null
    /// as empty.
    /// </summary>
    private static RenderFragment ScopeLabel(string text, string? sub) => builder =>
    {
        builder.AddContent(0, text + " ");
        builder.OpenElement(1, "span");
        builder.AddAttribute(2, "class", "msd-sub");
        builder.AddAttribute(3, ScopeId);
        builder.AddContent(4, "(" + sub + ")");
        builder.CloseElement();
    };

    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// AllTabs mirrors the top scope choice, and a null direction means that part is left unsorted.
    /// </summary>
    public sealed record Choice(bool AllTabs, bool? TabsAsc, bool? ButtonsAsc, bool AllPages);
}
