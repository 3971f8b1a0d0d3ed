using System.Runtime.InteropServices;

namespace JalsaLix.Waiter.App;

/// <summary>
/// One new kitchen ticket per signal: the local kitchen screen watches its station's
/// orders, and the chime is the whole point on that screen. A rising two-note chime, generated
/// once and replayed from memory: the webview cannot play sound without a user gesture, which
/// this app never gets, so the chime is played PC-side. Windows only.
/// </summary>
internal static class KitchenChime
{
    private static readonly object Gate = new();
    private const uint SND_ASYNC = 0x0001;               // return at once, play in the background
    private const uint SND_NODEFAULT = 0x0002;           // silence beats a Ding when the WAV will not play
    private const uint SND_MEMORY = 0x0004;              // the "file name" is the WAV in memory
    /// <summary>
    /// The buffer's address goes to PlaySound with SND_ASYNC, so it must stay valid while the sound
    /// plays; that is why it is never freed.
    /// </summary>
    private static nint _wav;                            // built once, and never freed: the sound lives with the app
    private static bool _failedOnce;

    [DllImport("winmm.dll", SetLastError = true)]
    private static extern bool PlaySound(nint pszSound, nint hmod, uint fdwSound);

    public static void Play()
    {
        try
        {
            lock (Gate)
            {
                // Built on the first call only; the lock stops two first calls from each
                // allocating a buffer.
                if (_wav == nint.Zero)
                {
                    var wav = BuildChimeWav();
                    _wav = Marshal.AllocHGlobal(wav.Length);
                    Marshal.Copy(wav, 0, _wav, wav.Length);
                }
            }

            if (!PlaySound(_wav, nint.Zero, SND_ASYNC | SND_NODEFAULT | SND_MEMORY))
            {
                throw new InvalidOperationException($"PlaySound failed ({Marshal.GetLastWin32Error()})");
            }

            TillHost.Log("New kitchen ticket: chime");
        }
        catch (Exception ex)
        {
            // Only the first failure is logged, so a silent machine does not flood the log on
            // every ticket.
            if (_failedOnce)
            {
                return;
            }

            _failedOnce = true;
            TillHost.Log("New ticket chime cannot play: " + ex.Message);
        }
    }

    /// A 16-bit mono WAV: two sine notes (880 Hz and 1320 Hz) with a quick attack and release,
    /// hard edges clicking otherwise. Exposed for tests.
    internal static byte[] BuildChimeWav()
    {
        const int Rate = 22050;
        const int Edge = 220; // ~10 ms attack/release so nothing flicks on or off mid-cycle
        double[] notes = [880, 1320];
        double[] seconds = [0.15, 0.30];

        var samples = new List<short>();
        for (var n = 0; n < notes.Length; n++)
        {
            // Samples per note: 22050 × 0.15 = 3307 for the first note, 22050 × 0.30 = 6615 for
            // the second.
            var length = (int)(Rate * seconds[n]);
            for (var i = 0; i < length; i++)
            {
                // Ramps from 0 to 1 over the first 220 samples, stays at 1, then falls back to 0
                // over the last 220.
                var amp = Math.Min(1.0, Math.Min(i, length - 1 - i) / (double)Edge);
                if (n == notes.Length - 1)
                {
                    // Gain falls linearly from 1 at the start to 0.4 at the note's end.
                    amp *= 1 - 0.6 * i / length; // the last note fades out
                }

                // The 0.8 scale keeps the peak below short.MaxValue, so the cast cannot overflow.
                var value = Math.Sin(2 * Math.PI * notes[n] * i / Rate) * amp * 0.8;
                samples.Add((short)(value * short.MaxValue));
            }
        }

        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        // Two bytes per 16-bit sample; 36 + data is the RIFF size, the 44-byte header less the 8
        // bytes of "RIFF" and the size field.
        var data = samples.Count * 2;
        writer.Write("RIFF".ToCharArray()); writer.Write(36 + data);
        writer.Write("WAVE".ToCharArray()); writer.Write("fmt ".ToCharArray());
        writer.Write(16); writer.Write((short)1); writer.Write((short)1); // PCM, mono
        // Byte rate = Rate × 2 (mono, 2 bytes per sample) = 44100; block align 2; 16 bits per
        // sample.
        writer.Write(Rate); writer.Write(Rate * 2); writer.Write((short)2); writer.Write((short)16);
        writer.Write("data".ToCharArray()); writer.Write(data);
        foreach (var sample in samples) writer.Write(sample);
        writer.Flush();
        return stream.ToArray();
    }
}
