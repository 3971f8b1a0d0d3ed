using System.Security.Cryptography;
using System.Text;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Seals a small setting (a sign-in kept in browser storage, say) so it never sits there in clear
/// and a changed copy is not read back. Built on SHA-256 and HMAC only, which every platform this
/// app runs on offers (the browser has no AES): a keyed stream hides the text and a MAC guards it.
/// </summary>
public static class SiteConfigCrypto
{
    private const string Prefix = "s1:";
    private const int NonceSize = 16, TagSize = 32;

    /// <summary>The text sealed with <paramref name="key"/>; a fresh nonce each time, so the same
    /// text never seals the same way twice.</summary>
    public static string Encrypt(string plain, string key)
    {
        var (enc, mac) = Keys(key);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var data = Encoding.UTF8.GetBytes(plain);
        Xor(data, enc, nonce);
        var sealedBytes = new byte[NonceSize + data.Length + TagSize];
        nonce.CopyTo(sealedBytes, 0);
        data.CopyTo(sealedBytes, NonceSize);
        HMACSHA256.HashData(mac, sealedBytes.AsSpan(0, NonceSize + data.Length)).CopyTo(sealedBytes, NonceSize + data.Length);
        return Prefix + Convert.ToBase64String(sealedBytes);
    }

    /// <summary>The text <see cref="Encrypt"/> sealed with the same key, or null when the input is
    /// not such a text, was changed, or was sealed with another key.</summary>
    public static string? TryDecrypt(string sealedText, string key)
    {
        if (sealedText is null || !sealedText.StartsWith(Prefix, StringComparison.Ordinal)) return null;
        byte[] bytes;
        try { bytes = Convert.FromBase64String(sealedText[Prefix.Length..]); }
        catch (FormatException) { return null; }
        if (bytes.Length < NonceSize + TagSize) return null;

        var (enc, mac) = Keys(key);
        var body = bytes.AsSpan(0, bytes.Length - TagSize);
        // The MAC is checked first and in constant time, so a changed text is never decoded.
        if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(mac, body), bytes.AsSpan(body.Length)))
            return null;
        var data = body[NonceSize..].ToArray();
        Xor(data, enc, bytes.AsSpan(0, NonceSize).ToArray());
        try { return new UTF8Encoding(false, true).GetString(data); }
        catch (DecoderFallbackException) { return null; }
    }

    // Separate keys for hiding and for guarding, both drawn from the caller's key.
    private static (byte[] Enc, byte[] Mac) Keys(string key) =>
        (SHA256.HashData(Encoding.UTF8.GetBytes("enc:" + key)), SHA256.HashData(Encoding.UTF8.GetBytes("mac:" + key)));

    // Counter-mode stream: block i is HMAC(enc, nonce | i); applying it twice gives the text back.
    private static void Xor(byte[] data, byte[] enc, byte[] nonce)
    {
        var input = new byte[NonceSize + 4];
        nonce.CopyTo(input, 0);
        for (int block = 0, at = 0; at < data.Length; block++)
        {
            BitConverter.TryWriteBytes(input.AsSpan(NonceSize), block);
            var stream = HMACSHA256.HashData(enc, input);
            for (var i = 0; i < stream.Length && at < data.Length; i++, at++)
                data[at] ^= stream[i];
        }
    }
}
