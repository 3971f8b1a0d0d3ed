namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One POS function to run: its number and up to three arguments, plus the yes/no flag the POS
/// function codes carry (typed as <c>%Name%arg1%arg2%arg3%1</c> or by number).
/// </summary>
public sealed record PosFnCall(int Fnnr, string? Arg1, string? Arg2, string? Arg3, bool Flag);
