namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// A period counted in end-of-days rather than dates: the <paramref name="Count"/> newest EODs,
/// or, when <paramref name="Nr"/> is given, the one EOD with that number (Count is then 1).
/// </summary>
public sealed record EodSpan(int Count, int? Nr);
