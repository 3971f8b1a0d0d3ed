/*
 * Holds at most one pending pairing link, passing it from a platform's link handler to the pairing
 * page. Offer parses a URI, stores it under a lock and then raises Arrived. The page reads Pending
 * and calls Clear with the link it showed, so a newer link offered in the meantime is kept.
 */
using System;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The one-slot handoff between "a link arrived" and "the pairing page is shown".
/// A platform drops a valid link here. The page takes the pending link, and clears it, when
/// it appears. The inbox holds pending links only. Once the page has cleared the link, the
/// inbox is empty again, so the same link is never handed over twice.
///
/// The texts beside it are what a device that cannot act on a link says, in place of a bare
/// "no".
/// </summary>
public static class PairingLinkInbox
{
    public const string SignedInText =
        "Sign out first, then tap the pairing link again.";
    // Read and written from more than one thread. The gate is a lock around the single
    // pending field. There is exactly one pending link and no queue, so an Offer that lands
    // while another link is still pending overwrites the slot with the new link.
    private static readonly object Gate = new();
    /// <summary>
    /// Written only inside Offer and Clear, and always under Gate.
    /// </summary>
    private static PairingLink? _pending;
    /// <summary>The one pending link (null when empty). Getter only — a platform drops a
    /// link via <see cref="Offer" /> rather than setting Pending, and clearing always goes
    /// through <see cref="Clear" />.</summary>
    public static PairingLink? Pending
    {
        get
        {
            lock (Gate)
            {
                return _pending;
            }
        }
    }
    /// <summary>
    /// What a device that is already paired says. The device has to be forgotten before a
    /// new pairing link has anywhere to land, and the text says so.
    /// </summary>
    public static string AlreadyPairedText(string title)
    {
        // An empty or whitespace title drops the " as ..." part. With title "Bar" the text reads
        // "This device is already paired as Bar. To pair it again, ...".
        return $"This device is already paired" + (string.IsNullOrWhiteSpace(title) ? "" : " as " + title) +
                ". To pair it again, forget its pairing on its start page, then ask for a new link.";
    }
    /// <summary>
    /// A platform hands a link here when it sees one. The returned bool tells the caller
    /// whether the link was recognised at all.
    /// </summary>
    public static bool Offer(string uri)
    {
        // A null from TryParse is the only rejection path, so the slot changes only for a
        // recognised link.
        PairingLink? candidate = PairingLink.TryParse(uri);
        if (candidate == null)
        {
            // Not a pairing link — leave Pending alone.
            return false;
        }
        lock (Gate)
        {
            _pending = candidate;
        }
        // Raised after the lock is released, on the thread that called Offer, so handlers run
        // without holding Gate. By the time a handler reads Pending, another Offer or Clear may
        // already have replaced the link.
        Arrived?.Invoke();
        return true;
    }
    public static event Action? Arrived;
    /// <summary>
    /// Empties the inbox. When <paramref name="only" /> is given, the inbox is emptied only
    /// while that same link instance is still the pending one.
    /// </summary>
    public static void Clear(PairingLink? only = null)
    {
        lock (Gate)
        {
            // The object cast forces a reference comparison even if PairingLink defines its own
            // equality. With only null, the slot is always emptied.
            if (only != null && (object?)_pending != only)
            {
                // A newer link is pending — leave that one in place. Matching by value would
                // wipe a link the page was never shown.
                return;
            }
            _pending = null;
        }
    }
}
