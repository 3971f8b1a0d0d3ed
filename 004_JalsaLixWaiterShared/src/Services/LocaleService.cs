using System.Globalization;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The device's locale — its choice of display and number culture. The code
/// is persisted through <see cref="IAppStorage"/> and, once applied, every
/// culture-aware conversion and <c>ToString()</c> on the live thread picks it up.
/// </summary>
public sealed class LocaleService
{
    public const string StorageKey = "waiter.locale";
    public const string DefaultCode = "en-ZA";

    // The selector's full list of English-speaking countries.
    public static readonly IReadOnlyList<(string Code, string Country)> Options =
    [
        ("en-ZA", "South Africa"),
        ("en-GB", "United Kingdom"),
        ("en-US", "United States"),
        ("en-AU", "Australia"),
        ("en-IE", "Ireland"),
        ("en-NZ", "New Zealand"),
    ];

    private readonly IAppStorage _storage;

    public LocaleService(IAppStorage storage) => _storage = storage;

    public string CurrentCode
    {
        get
        {
            var stored = _storage.GetString(StorageKey);
            // A blank or whitespace-only stored value counts as unset, so the default is returned;
            // any other string is returned as stored, even one that is not a valid culture code.
            return string.IsNullOrWhiteSpace(stored) ? DefaultCode : stored!;
        }
    }

    // The human label behind the code. A code outside [Options] falls back
    // to itself.
    public string CurrentName =>
        Options.FirstOrDefault(o => o.Code == CurrentCode).Country ?? CurrentCode;

    /// <summary>Pure persist — applies nothing.</summary>
    public void Set(string code) => _storage.SetString(StorageKey, code);

    /// <summary>Code → culture, calm on garbage: a bad code falls back
    /// to the default, then to invariant — it never throws.</summary>
    public static CultureInfo ToCulture(string? code)
    {
        // Empty input is routed through the default rather than straight to invariant, so a fresh
        // device still gets en-ZA formatting.
        if (string.IsNullOrWhiteSpace(code)) code = DefaultCode;
        try { return new CultureInfo(code!); }
        catch
        {
            // Second chance for a runtime that rejects the first code; invariant is the last
            // resort.
            try { return new CultureInfo(DefaultCode); }
            catch { return CultureInfo.InvariantCulture; }
        }
    }

    /// <summary>The stored culture — a pure read, applying nothing.</summary>
    public static CultureInfo Resolve(IAppStorage storage)
        => ToCulture(storage.GetString(StorageKey));

    /// <summary>Applies a culture as culture and UI culture, both current and
    /// default for new threads.</summary>
    public static void Apply(CultureInfo culture)
    {
        // The defaults cover threads and tasks started after this call; the two lines below cover
        // the thread already running, which the defaults do not change.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }

    /// <summary>Resolve + apply.</summary>
    public static void Apply(IAppStorage storage) => Apply(Resolve(storage));
}
