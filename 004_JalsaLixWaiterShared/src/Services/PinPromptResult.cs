namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Resultado da confirmação de PIN: credencial e se deve usar remoto.
/// </summary>
public sealed record PinPromptResult(string Pin, bool RequestRemote);
