namespace JalsaLix.Waiter.Shared.Components;

/// <summary>One fixed page of function buttons, as <see cref="MenuFunctionScreens"/> lists them.</summary>
public sealed record MenuScreen(string Name, MenuScreenButton[] Buttons);
