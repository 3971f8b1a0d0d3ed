using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

/// <summary>
/// The till's numeric keypad. It owns no display: the parent shows <see cref="Value"/> and feeds
/// each new value back in. Keys 0-9, the decimal point (when allowed), BS and CL; the hardware
/// keyboard types into it too while it has focus, and Enter raises <see cref="OnEnter"/>.
/// </summary>
public class TillNumPad : ComponentBase
{
    [Parameter] public string? Value { get; set; } = "";
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public bool AllowDecimal { get; set; } = true;
    [Parameter] public int MaxDecimals { get; set; } = 2;
    [Parameter] public int MaxLength { get; set; } = 12;
    /// <summary>False: a digit typed after a lone "0" replaces it, so "05" never shows.</summary>
    [Parameter] public bool KeepLeadingZero { get; set; }
    [Parameter] public EventCallback OnEnter { get; set; }

    private ElementReference _pad;

    private static string Sep => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

    // Focus the pad once so the hardware keys reach it without a tap first.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        try { await _pad.FocusAsync(); }
        catch { /* not focusable right now - the keys still work */ }
    }

    private Task Digit(char d)
    {
        var cur = Value ?? "";
        if (cur.Length >= MaxLength) return Task.CompletedTask;
        var sep = cur.IndexOf(Sep, StringComparison.Ordinal);
        // A full set of decimals takes no further digit.
        if (sep >= 0 && cur.Length - sep - Sep.Length >= MaxDecimals) return Task.CompletedTask;
        if (cur == "0" && !KeepLeadingZero) cur = "";
        return Set(cur + d);
    }

    private Task Point()
    {
        var cur = Value ?? "";
        if (!AllowDecimal || MaxDecimals <= 0 || cur.Contains(Sep) || cur.Length >= MaxLength) return Task.CompletedTask;
        // A point on an empty pad starts "0." so the value always reads as a number.
        return Set((cur.Length == 0 ? "0" : cur) + Sep);
    }

    private Task Backspace()
    {
        var cur = Value ?? "";
        return cur.Length == 0 ? Task.CompletedTask : Set(cur[..^1]);
    }

    private Task Set(string v)
    {
        // Kept locally too, so a fast second tap builds on it before the parent re-renders.
        Value = v;
        return ValueChanged.InvokeAsync(v);
    }

    private Task OnKey(KeyboardEventArgs e)
    {
        if (e.Key.Length == 1 && char.IsAsciiDigit(e.Key[0])) return Digit(e.Key[0]);
        return e.Key switch
        {
            "." or "," or "Decimal" => Point(),
            "Backspace" => Backspace(),
            "Delete" or "Escape" => Set(""),
            "Enter" or "NumpadEnter" => OnEnter.InvokeAsync(),
            _ => Task.CompletedTask,
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tnp");
        builder.AddAttribute(2, "tabindex", "0");
        builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
        builder.AddElementReferenceCapture(4, r => _pad = r);
        foreach (var d in "789456123")
            Key(builder, 5, "tkey tkey--blue", d.ToString(), () => Digit(d));
        // Without a decimal point the clear key takes its place.
        if (AllowDecimal) Key(builder, 6, "tkey tkey--blue", Sep, Point);
        else Key(builder, 7, "tkey tkey--red", "CL", () => Set(""));
        Key(builder, 8, "tkey tkey--blue", "0", () => Digit('0'));
        Key(builder, 9, "tkey tkey--red", "BS", Backspace);
        if (AllowDecimal) Key(builder, 10, "tkey tkey--red tnp-wide", "CL", () => Set(""));
        builder.CloseElement();
    }

    private void Key(RenderTreeBuilder builder, int sequence, string css, string label, Func<Task> onClick)
    {
        // A region per key, so the inner sequence numbers repeat safely inside the loop.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", css);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // Mouse-down is cancelled so a tap keeps the focus where the typing goes.
        builder.AddEventPreventDefaultAttribute(4, "onmousedown", true);
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
