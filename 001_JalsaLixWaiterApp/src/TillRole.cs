namespace JalsaLix.Waiter.App;

/// <summary>The kinds of screen one PC's till copies can be (<c>--screen pos|kds|ods|backoffice</c>).</summary>
public enum TillRole { Pos, Kds, Ods, BackOffice }
