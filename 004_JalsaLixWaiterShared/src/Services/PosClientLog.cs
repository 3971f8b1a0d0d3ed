using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Client diagnostics, maximally focused. We log only two things: (a) a red
/// ERROR when something failed, with where it happened, and (b) important
/// INFO / WARN-level flow. Nothing else.
/// </summary>
public sealed class PosClientLog
{
    public static PosClientLog? Current { get; private set; }

    /// <summary>How long lines collect before flushing, so a whole burst of
    /// errors becomes one bulk request instead of one request per line.</summary>
    internal static TimeSpan FlushDelay = TimeSpan.FromSeconds(3);
    internal TimeSpan FlushAfter { get; set; } = FlushDelay;
    internal const int MaxBatch = 20;
    internal const int MaxQueued = 60;       // hard cap: an error storm cannot grow the queue forever
    internal const int MaxLineChars = 2000;

    private readonly ITillShell _till;       // the till keeps its own local log; we forward
    private readonly JalsaLixApi _api;
    private readonly IAppStorage? _storage;
    private readonly object _lock = new();
    private readonly List<Queued> _queue = new();
    private int _dropped;
    private bool _flushScheduled;
    private bool _crashNoteQueued;

    public PosClientLog(ITillShell till, JalsaLixApi api, IAppStorage? storage = null)
    {
        _till = till;
        _api = api;
        _storage = storage;
        // The most recently constructed instance replaces any earlier one as Current.
        Current = this;
    }

    /// <summary>Storage slot for the note left behind by a native crash.</summary>
    internal const string CrashNoteKey = "client_log_crash_note";

    /// <summary>True while the POS screen is shown. Only ERRORs are sent from
    /// outside the POS screen (e.g. the app logging out because it lost sync):
    /// those are exactly when you need the log server-side, since there is no
    /// user on the till to read a local one.</summary>
    public bool OnPosScreen { get; set; }

    private Func<string>? _pageOf;

    /// <summary>Track the current page (a captured base-relative URL like
    /// "pos" or "pos/modifier-editor"). Every ERROR line is then prefixed with
    /// the page it happened on, so you can see WHICH screen failed without
    /// the waiter describing it.</summary>
    public void FollowPage(Microsoft.AspNetCore.Components.NavigationManager nav) =>
        _pageOf = () =>
        {
            var path = nav.ToBaseRelativePath(nav.Uri);
            int cut = path.IndexOfAny(new[] { '?', '#' });
            // Example: "pos/order?id=5#top" is logged as "pos/order".
            return cut < 0 ? path : path[..cut];    // no query-string secrets in the log
        };

    public void Info(string text) => Write("INFO", text);
    public void Warn(string text) => Write("WARN", text);
    public void Error(string text, Exception? ex = null) =>
        Write("ERROR", ex == null ? text : text + " | " + Describe(ex));

    /// <summary>An exception as a stable, regroupable one-liner: type, message,
    /// and a few stack frames. The WHERE matters more than the how-deep.</summary>
    public static string Describe(Exception ex)
    {
        // Only the first four non-empty frame lines are kept, joined with " / ".
        string frames = string.Join(" / ", (ex.StackTrace ?? "")
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Take(4));
        var inner = ex.InnerException == null ? "" : " <- " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message;
        return $"{ex.GetType().Name}: {ex.Message}{inner} @ {frames}";
    }

    /// <summary>Store a human note next to the time, so the NEXT launch can say
    /// "the app closed". Best-effort: a storage hiccup must not mask the crash.</summary>
    public static void NoteCrash(IAppStorage storage, Exception ex)
    {
        try
        {
            storage.SetString(
                CrashNoteKey,
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {DescribeCrash(ex)}");
        }
        catch { }
    }

    /// <summary>Flush the note left by the previous run, once, into the server
    /// log.</summary>
    public void SendPendingCrashNote()
    {
        if (_storage == null || _crashNoteQueued) return;
        // Without a site and a token the post would fail anyway; the note stays in storage and a
        // later call, after login, sends it.
        if (!_api.IsSiteSelected || string.IsNullOrEmpty(_api.BearerToken)) return;   // auth later, once the user is known
        string note;
        try { note = _storage.GetString(CrashNoteKey); }
        catch { return; }
        if (string.IsNullOrWhiteSpace(note)) return;

        // Set before Write so a second call cannot queue the same note twice; Write and the flush
        // failure path reset it when the note does not reach the server.
        _crashNoteQueued = true;     // the line is queued below; clear only once the server took it
        Write("ERROR", "the app crashed earlier: " + note, crashNote: true);
    }

    /// <summary>The exception class and crash site (the first few stack frames,
    /// argument lists dropped) for each exception in the chain. No message
    /// text: an SQL fragment or item name inside a message is not something
    /// to leak.</summary>
    internal static string DescribeCrash(Exception? ex)
    {
        if (ex is null) return "an unknown error";

        var parts = new List<string>();
        // At most four exceptions of the inner chain are described, each with at most six frames.
        for (var e = ex; e != null && parts.Count < 4; e = e.InnerException)
        {
            var frames = (e.StackTrace ?? "")
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(l => l.StartsWith("at ", StringComparison.Ordinal) ? l[3..] : l)   // drop the runtime's frame prefix
                .Select(f => { int paren = f.IndexOf('('); return paren > 0 ? f[..paren] : f; })  // drop the argument list
                .Take(6)
                .ToList();
            parts.Add($"{e.GetType().FullName} at " + (frames.Count == 0 ? "(no stack)" : string.Join(" < ", frames)));
        }
        return string.Join(" <- ", parts);
    }

    private void Write(string level, string text, bool crashNote = false)
    {
        try
        {
            string? page = null;
            if (level == "ERROR")
            {
                // The page lookup runs user navigation code; a failure there must not lose the
                // error line itself.
                try { page = _pageOf?.Invoke(); } catch { }
            }

            // Cleaning after the page prefix means the prefix also counts toward the
            // 2000-character limit.
            string clean = Clean(string.IsNullOrEmpty(page) ? text : $"[{page}] {text}");
            // Blank or whitespace-only text produces no line at all.
            if (clean.Length == 0) return;

            // On the till the line goes to the till's own log; elsewhere to the console.
            if (_till.IsTill)
            {
                _till.Log("POS " + level + " " + clean);
                // The till's log now holds the line, so the note can go.
                if (crashNote) ClearCrashNote();
                return;
            }
            Console.WriteLine("[POS " + level + "] " + clean);

            // Only ERRORs leave the POS screen (login/logout, dialogs, etc.); INFO
            // and WARN off-screen are not worth a request or a spot in the ring.
            if (level != "ERROR" && !OnPosScreen) return;

            lock (_lock)
            {
                // At the cap the line is dropped and only counted; a dropped crash note resets its
                // flag so a later SendPendingCrashNote can queue it again.
                if (_queue.Count >= MaxQueued) { _dropped++; if (crashNote) _crashNoteQueued = false; return; }
                _queue.Add(new Queued(new ClientLogLine_Api
                {
                    at_unix_ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    level = level,
                    text = clean
                }, CrashNote: crashNote));
                // Only one flush loop runs at a time; later lines just join the queue it is
                // already draining.
                if (_flushScheduled) return;
                _flushScheduled = true;
            }
            _ = FlushLaterAsync();
        }
        catch
        {
            // A logger that throws is worse than one that drops a line.
        }
    }

    private async Task FlushLaterAsync()
    {
        try
        {
            // The first send waits one delay, so lines written in that window go together, at most
            // 20 per request.
            await Task.Delay(FlushAfter);
            while (true)
            {
                List<Queued> batch;
                lock (_lock)
                {
                    // The dropped count becomes one WARN line inside the queue, so it goes out in
                    // the same order as the lines around it; this line may push the queue one past
                    // MaxQueued.
                    if (_dropped > 0)
                    {
                        _queue.Add(new Queued(new ClientLogLine_Api
                        {
                            at_unix_ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                            level = "WARN",
                            text = $"{_dropped} client log line(s) dropped (queue full)"
                        }));
                        _dropped = 0;
                    }

                    // Clearing the scheduled flag under the same lock as the emptiness check means
                    // a Write that comes after it always starts a new flush loop.
                    if (_queue.Count == 0) { _flushScheduled = false; return; }
                    batch = _queue.Take(MaxBatch).ToList();
                    _queue.RemoveRange(0, batch.Count);
                }

                bool ok;
                int? status = null;
                try
                {
                    var r = await _api.PostClientLogAsync(new ClientLogRequest_Api
                    {
                        lines = batch.Select(q => q.Line).ToList(),
                        app_version = AppVersion
                    });
                    ok = r.Success;
                    status = r.HttpStatus;
                }
                catch { ok = false; }   // network hiccup: requeue the batch, try again in a few seconds

                if (ok)
                {
                    // The note was accepted: clear it, or the next launch
                    // reports this same crash all over again forever.
                    if (batch.Any(q => q.CrashNote)) ClearCrashNote();
                }
                else
                {
                    // A 403 or 404 will not go away on a resend. Every other
                    // failure is worth one retry before giving up.
                    bool parked = status is 403 or 404;
                    // Each line gets at most one resend: lines already marked Retried are
                    // discarded here, so a batch that keeps failing is gone after two attempts.
                    var keep = parked ? [] : batch.Where(q => !q.Retried).Select(q => q with { Retried = true }).ToList();
                    lock (_lock)
                    {
                        // Requeued lines go to the front, ahead of newer ones, but only into free
                        // room; any overflow is counted as dropped, so the cap of 60 still holds.
                        int room = Math.Max(0, MaxQueued - _queue.Count);
                        _queue.InsertRange(0, keep.Take(room));
                        _dropped += Math.Max(0, keep.Count - room);

                        // A crash note that was not requeued stays in storage;
                        // let a later call send it again.
                        if (batch.Any(q => q.CrashNote) && !_queue.Any(q => q.CrashNote))
                            _crashNoteQueued = false;
                    }
                }
                // The wait between batches also spaces out retries after a failure.
                await Task.Delay(FlushAfter);
            }
        }
        catch
        {
            // If the loop dies unexpectedly, the flag is reset so the next Write can schedule a
            // new flush; lines still queued wait until then.
            lock (_lock) _flushScheduled = false;
        }
    }

    /// <summary>"app_version": the assembly's informational version without
    /// the build metadata, else its plain version.</summary>
    static readonly string AppVersion =
        (typeof(PosClientLog).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false)
            .OfType<System.Reflection.AssemblyInformationalVersionAttribute>().FirstOrDefault()?.InformationalVersion
         ?.Split('+')[0]) ?? typeof(PosClientLog).Assembly.GetName().Version?.ToString() ?? "";

    private void ClearCrashNote()
    {
        // Storing null clears the slot; like the write in NoteCrash, a failure here is ignored.
        try { _storage?.SetString(CrashNoteKey, null); }
        catch { }
    }

    private static string Clean(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return "";
        // Control characters, newlines included, become spaces, so one entry always stays on one
        // line in the till log and the server log.
        var c = new string(text.Select(ch => char.IsControl(ch) ? ' ' : ch).ToArray()).Trim();
        // Example: a 2500-character line keeps its first 2000 characters plus " [cut]".
        return c.Length <= MaxLineChars ? c : c[..MaxLineChars] + " [cut]";
    }

    private sealed record Queued(ClientLogLine_Api Line, bool Retried = false, bool CrashNote = false);
}
