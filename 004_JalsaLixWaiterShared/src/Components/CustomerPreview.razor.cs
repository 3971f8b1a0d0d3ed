using Microsoft.AspNetCore.Components;
using System.Linq;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A static preview of how a picked customer appears: the customer
/// picker's card (name, phone, one-line address, company), the
/// delivery slip's lines, and the account facts (balance, credit
/// limit, birthday). A preview, not a picker: it picks nothing and
/// opens nothing.
/// </summary>
public partial class CustomerPreview : ComponentBase
{
    public sealed record CustomerAddressPreview(string Name,
        string Line1, string Line2, string City,
        string AreaCode, string Tel,
        string Instructions);

    [Parameter]
    public string Name { get; set; }

    /// <summary>
    /// The number is shown as "#nr" only when it is given.
    /// </summary>
    [Parameter]
    public int? Nr { get; set; }

    [Parameter]
    public CustomerAddressPreview Address { get; set; }

    [Parameter]
    public string Company { get; set; }

    /// <summary>Amount due; shown as zero when not given.</summary>
    [Parameter]
    public decimal? Balance { get; set; }

    /// <summary>Credit limit: the row's own, or the company's one.</summary>
    [Parameter]
    public decimal? Limit { get; set; }

    /// <summary>
    /// Changes only the limit caption; the usage bar uses Limit either way.
    /// </summary>
    [Parameter]
    public bool LimitFromCompany { get; set; }

    [Parameter]
    public string Birthday { get; set; }

    /// <summary>
    /// An inactive customer is shown dimmed and marked as not
    /// offered by the picker.
    /// </summary>
    [Parameter]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Null when there is no address or no phone number; the area code is prefixed only when
    /// present, so "030" and "12345" give "030 12345".
    /// </summary>
    private string Tel =>
        Address != null && !string.IsNullOrWhiteSpace(Address.Tel)
            ? (string.IsNullOrWhiteSpace(Address.AreaCode)
                ? Address.Tel.Trim()
                : Address.AreaCode.Trim() + " " + Address.Tel.Trim())
            : null;

    private string Instructions =>
        Address?.Instructions;

    /// <summary>
    /// Blank parts are dropped before joining, so there are never doubled commas, and an address
    /// with no usable parts gives "" and the picker card skips that row.
    /// </summary>
    private string OneLineAddress() => Address == null
        ? ""
        : string.Join(", ",
            new[] { Address.Line1, Address.Line2, Address.City }
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim()));

    /// <summary>
    /// The delivery slip's lines: each non-empty address part on its
    /// own line, then the name, then the phone prefixed with "Tel.".
    /// </summary>
    private System.Collections.Generic.IEnumerable<string> SlipLines()
    {
        if (Address != null)
        {
            foreach (var part in new[] { Address.Line1, Address.Line2, Address.City })
            {
                if (!string.IsNullOrWhiteSpace(part)) yield return part.Trim();
            }
        }

        if (!string.IsNullOrWhiteSpace(Name)) yield return Name.Trim();

        // Tel is read once here, because every read of the property rebuilds the phone string.
        var tel = Tel;
        if (tel != null) yield return "Tel. " + tel;
    }

    /// <summary>
    /// A blank name still shows placeholder text on the picker card, while the slip leaves the name
    /// line out.
    /// </summary>
    private static string Shown(string s) =>
        string.IsNullOrWhiteSpace(s) ? "(no name yet)" : s.Trim();
}
