/*
 * Search scopes; BackOffice is zero, so an unset BoScope means BackOffice.
 */
namespace JalsaLix.Waiter.Shared.Services;

public enum BoScope { BackOffice, Reports }
