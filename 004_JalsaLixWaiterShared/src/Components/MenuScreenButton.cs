namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One function button of a fixed page: the function it launches with its arguments, and how
/// it looks.
/// </summary>
/// <param name="FunctionId">The POS function number.</param>
/// <param name="DefaultText">The caption the button shows unless <paramref name="Text"/> is set.</param>
/// <param name="QatData">The function's first argument.</param>
/// <param name="FtSerial">The function's second argument.</param>
/// <param name="Text">Own caption, in place of the default; null keeps the default.</param>
/// <param name="Bg">The background colour as a hex colour.</param>
/// <param name="ChildImage">The icon file shown on the button; null for none.</param>
/// <param name="FontSize">The caption's size in points.</param>
/// <param name="ColSpan">The button's width.</param>
/// <param name="Fg">A second colour laid over the button as a marker; null for none.</param>
/// <param name="CoverCount">How much of the button the <paramref name="Fg"/> marker covers; null with no marker.</param>
public sealed record MenuScreenButton(
    int FunctionId,
    string DefaultText,
    string? QatData,
    string? FtSerial,
    string? Text,
    string Bg,
    string? ChildImage,
    decimal FontSize,
    decimal ColSpan,
    string? Fg,
    int? CoverCount);
