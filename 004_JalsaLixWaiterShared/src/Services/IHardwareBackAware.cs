namespace JalsaLix.Waiter.Shared.Services;

/// <summary>A page that handles the hardware Back button itself instead of the host navigating back.</summary>
public interface IHardwareBackAware
{
    Task OnHardwareBackAsync();
}
