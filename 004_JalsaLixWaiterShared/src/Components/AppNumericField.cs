using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The numeric field for any figure typed by a person: a MudNumericField that reads a comma
/// decimal separator back correctly.
/// </summary>
public class AppNumericField<T> : MudNumericField<T>
{
    /// <summary>
    /// Replaces the default converter so every typed figure goes through comma-aware reading.
    /// </summary>
    public AppNumericField() => Converter = new DecimalBoxConverter<T>();
}
