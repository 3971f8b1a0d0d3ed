/*
 * Renders an on-screen keyboard component: a text input followed by a wide QWERTY block and a
 * compact phone block, both emitted on every render and told apart only by their row class. Each
 * key press goes through Type, Insert, Backspace or Clear and ends in Set, which updates Value and
 * raises ValueChanged so a parent can bind the text two-way. The flags _shift, _caps, _autoCap and
 * _symbols are shared by both blocks; Typed reads them both to produce characters and to label the
 * keys. Typing on the input itself is routed through Set as well, and Enter raises OnEnter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

/// <summary>
/// The shared on-screen keyboard for the till's text fields.  The full layout is a
/// QWERTY block (SHIFT for caps/symbols, CAPS lock, BS, CL, SPACE); the phone layout
/// is compact and flips to a symbol page.
/// </summary>
public class TillKeyboard : ComponentBase
{
    [Parameter] public string? Value { get; set; } = "";
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public int MaxLength { get; set; } = 200;
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public EventCallback OnEnter { get; set; }
    [Parameter] public bool Digits { get; set; }

    private ElementReference _input;
    private bool _shift;
    private bool _caps;
    private bool _symbols;
    private bool _autoCap;

    private enum KeyKind { Char, Space, Backspace, Clear, Caps, Shift, Page }

    /// <summary>
    /// Units is the key's relative width and becomes its flex-grow in RenderKey; Plain and Shifted
    /// are read only for Char keys.
    /// </summary>
    private sealed record KeyDef(KeyKind Kind, char Plain = ' ', char Shifted = ' ', int Units = 1);

    // Full keyboard: a letter's shifted form capitalises it; anything else uses the
    // printed shift layer.
    private static readonly KeyDef[][] Rows =
    [
        [C('1', '!'), C('2', '@'), C('3', '#'), C('4', '$'), C('5', '%'), C('6', '^'), C('7', '&'),
         C('8', '*'), C('9', '('), C('0', ')'), C('-', '_'), new(KeyKind.Backspace, Units: 2)],
        [L('q'), L('w'), L('e'), L('r'), L('t'), L('y'), L('u'), L('i'), L('o'), L('p'),
         C('\'', '"'), new(KeyKind.Clear, Units: 2)],
        [new(KeyKind.Caps, Units: 2), L('a'), L('s'), L('d'), L('f'), L('g'), L('h'), L('j'),
         L('k'), L('l'), C(',', ';'), C('.', ':')],
        [new(KeyKind.Shift, Units: 2), L('z'), L('x'), L('c'), L('v'), L('b'), L('n'), L('m'),
         C('/', '?'), C('@', '@'), new(KeyKind.Shift, Units: 2)],
        [C('(', '('), C(')', ')'), new(KeyKind.Space, Units: 9), C('#', '#'), C('!', '!')]
    ];

    // Compact phone layout, four rows.
    private static readonly KeyDef[][] PhoneRows =
    [
        [.. "qwertyuiop".Select(PL)],
        [.. "asdfghjkl".Select(PL), P('\'')],
        [new(KeyKind.Shift, Units: 3), .. "zxcvbnm".Select(PL), new(KeyKind.Backspace, Units: 3)],
        [new(KeyKind.Clear, Units: 3), new(KeyKind.Page, Units: 3), P(','), new(KeyKind.Space, Units: 10), P('.')]
    ];

    /// <summary>
    /// Its bottom row matches the letter page, so Clear, Page, comma, Space and full stop stay in
    /// place when the pages flip.
    /// </summary>
    private static readonly KeyDef[][] PhoneSymbolRows =
    [
        [.. "1234567890".Select(P)],
        [.. "!@#$%^&*()".Select(P)],
        [.. "-_'\";:/?".Select(P), new(KeyKind.Backspace, Units: 4)],
        [new(KeyKind.Clear, Units: 3), new(KeyKind.Page, Units: 3), P(','), new(KeyKind.Space, Units: 10), P('.')]
    ];

    /// <summary>
    /// C pairs an explicit plain and shifted character, L makes a letter whose shifted form is its
    /// upper case, and P and PL are the phone versions at width 2, with P giving the same character
    /// on both layers.
    /// </summary>
    private static KeyDef C(char plain, char shifted) => new(KeyKind.Char, plain, shifted);
    private static KeyDef L(char letter) => new(KeyKind.Char, letter, char.ToUpperInvariant(letter));
    private static KeyDef P(char c) => new(KeyKind.Char, c, c, Units: 2);
    private static KeyDef PL(char letter) => new(KeyKind.Char, letter, char.ToUpperInvariant(letter), Units: 2);

    // On a phone, SHIFT cycles shift -> caps-lock -> off rather than making a momentary modifier.
    private void PhoneShift()
    {
        // Trace: off goes to shift, shift goes to caps lock, and caps lock turns both flags off.
        if (_caps)
        {
            _caps = false;
            _shift = false;
        }
        else if (_shift)
        {
            _shift = false;
            _caps = true;
        }
        else
        {
            _shift = true;
        }
    }

    protected override void OnInitialized()
    {
        // Automatic capitalisation starts only when the field opens empty, and Digits opens the
        // phone block on its symbol page.
        _autoCap = string.IsNullOrEmpty(Value);
        _symbols = Digits;
    }

    // Focus the field shortly after it first renders.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await Task.Delay(100);
            try { await _input.FocusAsync(); }
            catch { /* not focusable right now - harmless */ }
        }
    }

    // Letters: SHIFT or the automatic first capital, flipped by CAPS.  Other keys: SHIFT alone.
    private char Typed(KeyDef k)
    {
        // The XOR lets CAPS invert the other two: with CAPS on and an empty field, true ^ true is
        // false, so 'q' types lowercase; with CAPS off it types 'Q'.
        if (char.IsLetter(k.Plain))
            return (_shift || _autoCap) ^ _caps ? k.Shifted : k.Plain;
        // CAPS has no effect here, so digits and punctuation change only while SHIFT is on.
        return _shift ? k.Shifted : k.Plain;
    }

    /// <summary>
    /// Key labels come from the same rule as typing, so they show upper case whenever the next
    /// press would produce it.
    /// </summary>
    private string Cap(KeyDef k) => Typed(k).ToString();

    private Task Type(KeyDef k)
    {
        var ch = Typed(k);
        _shift = false;        // SHIFT is one-shot
        _autoCap = false;      // typing something ends the first-letter capitalisation
        return Insert(ch.ToString());
    }

    private Task Insert(string text)
    {
        var cur = Value ?? "";
        // Text that would exceed MaxLength is dropped as a whole rather than cut; with MaxLength
        // 200 and 200 characters present, a press does nothing.
        return cur.Length + text.Length > MaxLength ? Task.CompletedTask : Set(cur + text);
    }

    private Task Backspace()
    {
        var cur = Value ?? "";
        if (cur.Length == 0) return Task.CompletedTask;
        // Removes exactly one character; an empty value returns early so the range never runs on
        // an empty string.
        var next = cur[..^1];
        if (next.Length == 0)
            _autoCap = true;
        return Set(next);
    }

    private Task Clear()
    {
        _autoCap = true;
        return Set("");
    }

    private Task Set(string? v)
    {
        // Value is assigned locally so the next key press sees the new text even before the parent
        // passes it back.
        Value = v;
        return ValueChanged.InvokeAsync(v);
    }

    // Hardware keys and browser autofill arrive on the input itself, outside these buttons.
    private Task OnInput(ChangeEventArgs e)
    {
        var s = e.Value?.ToString() ?? "";
        // Automatic capitalisation follows the field: on only when the input has been emptied.
        _autoCap = s.Length == 0;
        return Set(s);
    }

    private Task OnKey(KeyboardEventArgs e) =>
        e.Key is "Enter" or "NumpadEnter" ? OnEnter.InvokeAsync() : Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tk-board");

        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", "till-display tk-display");
        builder.AddAttribute(4, "type", "text");
        // inputmode none keeps the device's own soft keyboard from opening over this one.
        builder.AddAttribute(5, "inputmode", "none");
        builder.AddAttribute(6, "autocomplete", "off");
        builder.AddAttribute(7, "maxlength", MaxLength);
        builder.AddAttribute(8, "placeholder", Placeholder);
        builder.AddAttribute(9, "aria-label", Placeholder);
        builder.AddAttribute(10, "value", Value);
        // Both handlers are created with this component as receiver, so after each event it
        // re-renders and the key labels follow the new state.
        builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
        builder.AddElementReferenceCapture(13, r => _input = r);
        builder.CloseElement();

        foreach (var row in Rows)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tk-row tk-row--wide");
            foreach (var key in row)
                builder.AddContent(16, KeyButton(key, phone: false));
            builder.CloseElement();
        }

        // Only the phone block changes pages; the wide block always shows Rows.
        foreach (var row in _symbols ? PhoneSymbolRows : PhoneRows)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tk-row tk-row--phone");
            foreach (var key in row)
                builder.AddContent(19, KeyButton(key, phone: true));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private RenderFragment KeyButton(KeyDef k, bool phone) => builder =>
    {
        // The tk-word class is added only to phone keys that carry a word label.
        var word = phone ? " tk-word" : "";
        switch (k.Kind)
        {
            case KeyKind.Char:
                RenderKey(builder, "tkey tkey--blue", k.Units,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Type(k)), Cap(k));
                break;
            // Space goes straight to Insert, so it neither clears SHIFT nor ends automatic
            // capitalisation; after a leading space the next letter is still a capital.
            case KeyKind.Space:
                RenderKey(builder, "tkey tkey--blue", k.Units,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Insert(" ")), "SPACE");
                break;
            case KeyKind.Backspace:
                RenderKey(builder, "tkey tkey--red" + word, k.Units,
                    EventCallback.Factory.Create<MouseEventArgs>(this, Backspace), "BS");
                break;
            case KeyKind.Clear:
                RenderKey(builder, "tkey tkey--red" + word, k.Units,
                    EventCallback.Factory.Create<MouseEventArgs>(this, Clear), "CL");
                break;
            // CAPS toggles only the lock and shows orange while it is on.
            case KeyKind.Caps:
                RenderKey(builder, "tkey " + (_caps ? "tkey--orange" : "tkey--grey"), k.Units,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { _caps = !_caps; }), "CAPS");
                break;
            // The phone SHIFT cycles through PhoneShift, lights while shift or caps is set, and
            // reads CAPS when locked; this guarded case is matched before the plain Shift case
            // below.
            case KeyKind.Shift when phone:
                RenderKey(builder, "tkey " + (_shift || _caps ? "tkey--orange" : "tkey--grey") + word, k.Units,
                    EventCallback.Factory.Create<MouseEventArgs>(this, PhoneShift), _caps ? "CAPS" : "SHIFT");
                break;
            case KeyKind.Shift:
                RenderKey(builder, "tkey " + (_shift ? "tkey--orange" : "tkey--grey"), k.Units,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { _shift = !_shift; }), "SHIFT");
                break;
            case KeyKind.Page:
                RenderKey(builder, "tkey tkey--grey" + word, k.Units,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { _symbols = !_symbols; }), _symbols ? "ABC" : "123");
                break;
        }
    };

    // Mouse-down is cancelled so a tap never takes the focus away from the input.
    private static void RenderKey(RenderTreeBuilder builder, string css, int units,
        EventCallback<MouseEventArgs> onClick, string label)
    {
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "class", css);
        // Widths are relative within a row: the wide Space at 9 grows nine times as much as a
        // single letter at 1.
        builder.AddAttribute(23, "style", "flex-grow:" + units);
        builder.AddAttribute(24, "onclick", onClick);
        builder.AddEventPreventDefaultAttribute(25, "onmousedown", true);
        builder.AddContent(26, label);
        builder.CloseElement();
    }
}
