namespace JalsaLix.Waiter.Shared.Services;

public interface ISecretStore
{
    /// <summary>
    /// Secrets are read and written asynchronously; Remove reports whether anything was removed.
    /// </summary>
    Task<string> GetAsync(string key);
    Task SetAsync(string key, string value);
    bool Remove(string key);

    /// <summary>Removes every stored credential (logout / session reset).</summary>
    void RemoveAll();
}
