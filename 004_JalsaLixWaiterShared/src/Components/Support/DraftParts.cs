namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// One photo being carried by a draft - where it is kept, its size, its original size and
/// its name, exactly what a staged one holds.
/// </summary>
public sealed record DraftPhoto(string Handle, int Width, int Height,
    int OriginalWidth, int OriginalHeight, string? Name);

/// <summary>One voice note being carried by a draft.</summary>
public sealed record DraftVoice(string Handle, string Type, int Seconds);

/// <summary>One video being carried by a draft, by where it is kept.</summary>
public sealed record DraftVideo(string Handle);
