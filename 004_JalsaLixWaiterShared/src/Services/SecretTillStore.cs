namespace JalsaLix.Waiter.Shared.Services;

public sealed class SecretTillStore
{
    public const string Key = "jalsalix.till.secret";

    private readonly ISecretStore _secrets;
    private readonly Func<TimeSpan, Task> _delay;

    public SecretTillStore(ISecretStore secrets, Func<TimeSpan, Task>? delay = null)
    {
        _secrets = secrets;
        _delay = delay ?? (d => Task.Delay(d));
    }

    // True only when the last LoadAsync could not read the secret. Null from LoadAsync can
    // also mean there is no secret yet; the flag is what separates that from a store that
    // refused to answer.
    public bool LastReadFailed { get; private set; }

    public async Task<string?> LoadAsync()
    {
        var (value, failed) = await SecretTabletStore.ReadAsync(_secrets, Key, _delay);
        // Set on every load, so a good read clears an earlier failure.
        LastReadFailed = failed;
        // An empty stored string reads as no secret.
        return value is { Length: >0 } ? value : null;
    }

    public Task SaveAsync(string secret) => SecretTabletStore.WriteAsync(_secrets, Key, secret);

    public void Clear()
    {
        try
        {
            // Failures are swallowed, so clearing never throws to the caller.
            _secrets.Remove(Key);
        }
        catch
        {
        }
    }
}
