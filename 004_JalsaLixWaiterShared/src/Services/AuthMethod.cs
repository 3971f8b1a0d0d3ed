namespace JalsaLix.Waiter.Shared.Services;

/// <summary>How a person signs in: a local account or the directory's single sign-on.</summary>
public enum AuthMethod { Local, DirectorySso }
