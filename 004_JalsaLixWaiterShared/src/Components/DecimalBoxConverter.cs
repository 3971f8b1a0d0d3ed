using System.Globalization;
using MudBlazor;
using MudBlazor.Utilities.Exceptions;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Converter for MudNumericField that draws a figure with MudBlazor's default converter and reads
/// typed text back through NumericText.ToInvariant, so a ',' decimal separator is understood.
/// </summary>
internal sealed class DecimalBoxConverter<T> : IReversibleConverter<T, string>, ICultureAwareConverter
{
    // Whether T is decimal, double or float, nullable or not.
    public static readonly bool Handles;

    // Draws the figure in the box.
    private readonly DefaultConverter<T> _draw = new();

    // Reads the invariant text back into T.
    private static readonly DefaultConverter<T> Read = new();

    /// <summary>
    /// Delegates to the drawing converter, so the culture set by the field also reaches
    /// ConvertBack.
    /// </summary>
    public Func<CultureInfo> Culture
    {
        get => _draw.Culture;
        set => _draw.Culture = value;
    }

    public Func<string> Format
    {
        get => _draw.Format;
        set => _draw.Format = value;
    }

    public string Convert(T input) => _draw.Convert(input);

    /// <summary>
    /// Empty text goes straight to the default converter, which decides what a blank box means for
    /// T.
    /// </summary>
    public T ConvertBack(string input)
    {
        if (string.IsNullOrEmpty(input))
            return Read.ConvertBack(input);

        // Normalise the typed text to invariant form, reading it with the box's culture and the
        // current one.
        var invariant = NumericText.ToInvariant(input, Culture(), CultureInfo.CurrentCulture);

        // Nothing in the text is a figure.
        if (invariant is null)
            throw new ConversionException("Converter_InvalidNumber");

        // An empty result leaves the original text for the base converter to judge.
        return Read.ConvertBack(invariant.Length == 0 ? input : invariant);
    }

    /// <summary>
    /// Computed once per closed T; the converter itself does not consult Handles.
    /// </summary>
    static DecimalBoxConverter()
    {
        var item = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        Handles = item == typeof(decimal) || item == typeof(double) || item == typeof(float);
    }
}
