using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using StandardPure;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The article preview: the article drawn as its menu button, as its
/// receipt line and as its kitchen line, with the tag where it prints
/// and the printer groups the kitchen line goes to.
/// </summary>
public partial class ArticlePreview : ComponentBase {
    /// The article name; every other text falls back to it
    [Parameter] public string? Name { get; set; }
    /// The menu button's own text
    [Parameter] public string? DisplayName { get; set; }
    /// The receipt text
    [Parameter] public string? ReceiptName { get; set; }
    /// The kitchen text
    [Parameter] public string? KitchenName { get; set; }
    /// The button's picture; none or Guid.Empty draws no picture
    [Parameter] public Guid? ImageId { get; set; }
    /// Shown on the button when above zero, and on the receipt line when set
    [Parameter] public decimal? Price { get; set; }
    /// Open text: the receipt text is asked at the sale
    [Parameter] public bool OpenText { get; set; }
    /// The tag's text
    [Parameter] public string? Tag { get; set; }
    /// Print the tag on the receipt
    [Parameter] public bool TagOnReceipt { get; set; }
    /// Print the tag on the kitchen line
    [Parameter] public bool TagOnKitchen { get; set; }
    /// The printer groups the kitchen line goes to; none shows a warning
    [Parameter] public IReadOnlyList<string> PrinterGroups { get; set; } = Array.Empty<string>();
    /// An inactive article's button is drawn switched off
    [Parameter] public bool IsActive { get; set; } = true;
    /// The text a menu button shows: the button text, else the name, trimmed.
    public static string ButtonTextOf(string? name, string? displayName)
        => !string.IsNullOrWhiteSpace(displayName) ? displayName.Trim() : (name?.Trim() ?? "");
    /// <summary>
    /// The text of the receipt line: the receipt text, else the name, trimmed.
    /// </summary>
    /// <example>
    /// <code>
    /// string receiptText = ArticlePreview.ReceiptTextOf("Minute CCD", "5 CD Min utan timer");
    /// // receiptText = "5 CD Min utan timer";
    ///
    /// // falls back to the name when ReceiptText is empty
    /// string fallback = ArticlePreview.ReceiptTextOf("Minute CCD", "");
    /// // fallback = "Minute CCD";
    /// </code>
    /// </example>
    public static string ReceiptTextOf(string? name, string? receiptName)
        => !string.IsNullOrWhiteSpace(receiptName) ? receiptName.Trim() : (name?.Trim() ?? "");

    /// <summary>
    /// The text of the kitchen line: the kitchen text, else the receipt text,
    /// else the name, trimmed.
    /// </summary>
    public static string KitchenTextOf(string? name, string? receiptName, string? kitchenName)
        => !string.IsNullOrWhiteSpace(kitchenName) ? kitchenName.Trim() : ReceiptTextOf(name, receiptName);

    /// Whether the tag prints at this place: it is asked for there and the tag is not blank.
    private bool TagOn(bool where) => where && !string.IsNullOrWhiteSpace(Tag);

    /// <summary>
    /// Renders an empty string as "—", so tiles and receipt lines never show an unset value.
    /// </summary>
    /// <param name="text">The string to display.</param>
    /// <returns>The string itself, or "—" when it's empty.</returns>
    private static string Shown(string text) => text.Length == 0 ? "—" : text;
}
