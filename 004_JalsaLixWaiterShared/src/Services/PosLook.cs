using Microsoft.JSInterop;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Whether the POS screens are drawn dark or light. A till keeps the choice in its own storage and
/// knows it at once; any other device follows a choice it saved, or else its browser's colour
/// scheme, which is only known once the page can run script (<see cref="WatchAsync"/>).
/// </summary>
public sealed class PosLook
{
    private const string Key = "waiter.pos.look";
    private readonly IAppStorage _storage;

    public PosLook(IAppStorage storage, bool tillMode)
    {
        _storage = storage;
        if (!tillMode) return;
        Dark = Saved() ?? false;
        Known = true;
    }

    /// <summary>True once the look is known; the layout keeps the page hidden until then, so it
    /// does not flash in the wrong colours.</summary>
    public bool Known { get; private set; }

    public bool Dark { get; private set; }

    /// <summary>Set by the layout: whether a POS screen is showing, the screens this look is for.</summary>
    public bool OnPosScreen { get; set; }

    /// <summary>The look became known or changed.</summary>
    public event Action? Changed;

    /// <summary>Resolves the look on a device that is not a till: a saved choice, else the browser's
    /// preferred colour scheme. No script (prerendering) leaves it light.</summary>
    public async Task WatchAsync(IJSRuntime js)
    {
        if (Known) return;
        var dark = Saved();
        if (dark is null)
        {
            try
            {
                await using var query = await js.InvokeAsync<IJSObjectReference>("matchMedia", "(prefers-color-scheme: dark)");
                dark = await query.GetValueAsync<bool>("matches");
            }
            catch (JSException) { dark = false; }
            catch (InvalidOperationException) { dark = false; }
        }
        Dark = dark.Value;
        Known = true;
        Changed?.Invoke();
    }

    /// <summary>Chooses the look (the till strip's theme button) and keeps the choice.</summary>
    public void SetDark(bool dark)
    {
        _storage.SetString(Key, dark ? "dark" : "light");
        Dark = dark;
        Known = true;
        Changed?.Invoke();
    }

    private bool? Saved() => _storage.GetString(Key) switch
    {
        "dark" => true,
        "light" => false,
        _ => null,
    };
}
