using System;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Cell-class helpers for the cash-up workflow grids, so every grid shades
/// the cashier / staff columns the <i>same</i> way.
/// Strings only, so the callbacks stay allocation-cheap and each grid
/// caches them as static lambdas.
/// </summary>
public static class CashupCells
{
    /// <summary>
    /// These class names are the contract with the stylesheet, so renaming one here unstyles every
    /// grid until the CSS matches.
    /// </summary>
    public const string Difference = "cashup-diff";
    public const string Balanced = "cashup-balanced";
    public const string PosFigure = "cashup-pos-figure";
    /// <summary>
    /// This is a modifier of the POS-figure class. A cell that wants it presumably carries both
    /// class names, passed through the cell callback of InPosBlue.
    /// </summary>
    public const string CashFigure = "cashup-pos-figure--cash";

    /// <summary>Difference-colour class, or <c>null</c> at zero.</summary>
    public static string Diff(decimal d) => d == 0 ? null : Difference;

    /// <summary>Staff-figure band — Difference when the count is off, Balanced when
    /// it ties, null when the staff hasn't entered this figure yet.</summary>
    public static string Staff(decimal? v)
        => v is null ? null : (v == 0 ? Balanced : Difference);

    /// <summary>Gives the POS-figure band to a column's cells, header and footer,
    /// so the POS figures read as one block wherever they appear. Pass
    /// <paramref name="cell"/> to supply a different class for the cells.</summary>
    public static SectionColumn<T> InPosBlue<T>(this SectionColumn<T> col,
        Func<T, string> cell = null)
        => col.WithClasses(cell ?? (_ => PosFigure),
            _ => PosFigure, _ => PosFigure);
}
