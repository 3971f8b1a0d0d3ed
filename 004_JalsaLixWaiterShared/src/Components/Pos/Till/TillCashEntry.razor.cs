/*
 * Renders an amount entry with no amount field of its own: the label and the current Value text, a
 * row of note buttons, a TillNumPad and a comment button. Every change to the amount leaves
 * through ValueChanged, and the parent must pass it back as Value before the display changes. Note
 * buttons and the num pad share that same callback. The comment button opens PosTagDialog through
 * the injected IDialogService and reports the edited text through CommentChanged.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

/// <summary>
/// Big numeric entry screen used by every till dialog that captures a single
/// amount. Layout:
///
///   Amount:
///   [ display ]
///   [+10] [+20] [+50] [+100] [+200] [+500]
///   [ numeric pad ]
///   [ Comment: ... ] (tap opens a free-text dialog)
///
/// Notes are added to the current amount. Comment is a full-width button that
/// opens PosTagDialog.
/// </summary>
public class TillCashEntry : ComponentBase
{
    [Parameter] public string Label { get; set; } = "Amount:";
    [Parameter] public string Value { get; set; } = "";
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public string? Comment { get; set; }
    [Parameter] public EventCallback<string?> CommentChanged { get; set; }
    [Parameter] public string Title { get; set; } = "Comment";
    [Parameter] public bool CommentRequired { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback OnEnter { get; set; }
    [Inject] private IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Each value becomes one "+N" button, in this order, and is added to the current amount rather
    /// than replacing it.
    /// </summary>
    private static readonly decimal[] NoteValues =
        { 10m, 20m, 50m, 100m, 200m, 500m };

    /// <summary>
    /// Uses the current culture and NumberStyles.Number, so group separators and a sign are
    /// accepted; any text that fails to parse gives null rather than throwing.
    /// </summary>
    public static decimal? Parse(string text)
        => decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var amount)
            ? amount
            : null;

    /// <summary>
    /// Text that does not parse counts as zero, and the sum is always written back with two
    /// decimals; for example, in a culture with a '.' separator, "12.5" plus 20 sends "32.50".
    /// </summary>
    private Task AddNote(decimal note)
        => ValueChanged.InvokeAsync(((Parse(Value) ?? 0m) + note).ToString("0.00", CultureInfo.CurrentCulture));

    private async Task EnterComment()
    {
        var p = new DialogParameters<PosTagDialog>
        {
            { x => x.Title, Title },
            { x => x.Label, "Comment:" },
            { x => x.Current, Comment },
            { x => x.Hint, null! }
        };
        // Awaits twice: first for the dialog to open, then for its Result when it closes.
        var result = await (await DialogService.ShowAsync<PosTagDialog>(
            Title, p,
            new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true }))
            .Result;
        // A missing or canceled result, or data that is not a string, leaves Comment unchanged.
        if (result is not null && !result.Canceled
            && result.Data is string c)
        {
            // Whitespace-only input clears the comment to null; anything else is sent trimmed.
            await CommentChanged.InvokeAsync(string.IsNullOrWhiteSpace(c) ? null : c.Trim());
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tce");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tn-entry");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tn-label");
        builder.AddContent(6, Label);
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "till-display");
        builder.AddContent(9, Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tce-notes");
        // Every button reuses sequence numbers 12 to 18, which is how Blazor expects loop content
        // to be numbered so it can diff the repeated elements.
        foreach (var note in NoteValues)
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "tkey tkey--green tce-note");
            // Blazor omits a boolean attribute when it is false, so the buttons are only disabled
            // when Disabled is true.
            builder.AddAttribute(15, "disabled", Disabled);
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddNote(note)));
            // Preventing the default mousedown stops the button from taking focus from whatever
            // element had it.
            builder.AddEventPreventDefaultAttribute(17, "onmousedown", true);
            builder.AddContent(18, "+" + note.ToString("0"));
            builder.CloseElement();
        }
        builder.CloseElement();

        // Gets the same Value, ValueChanged and OnEnter as the notes, so typed digits and note
        // taps both reach the parent through one path.
        builder.OpenComponent<TillNumPad>(19);
        builder.AddComponentParameter(20, "Value", Value);
        builder.AddComponentParameter(21, "ValueChanged", ValueChanged);
        builder.AddComponentParameter(22, "OnEnter", OnEnter);
        builder.CloseComponent();

        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "tn-field tn-field--wide tce-comment");
        builder.AddAttribute(26, "disabled", Disabled);
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnterComment));
        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "tn-label");
        // "(required)" only changes the label; nothing here blocks an empty comment.
        builder.AddContent(30, "Comment" + (CommentRequired ? " (required)" : "") + ":");
        builder.CloseElement();
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "till-display tce-comment-text");
        builder.AddContent(33, Comment);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
