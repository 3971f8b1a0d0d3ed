// Stand-in for AddMauiBlazorWebView of Microsoft.AspNetCore.Components.WebView.Maui, which is not
// served on NuGet for plain net10.0.
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>
    /// Registers what a BlazorWebView's components need from the app's services: the served
    /// Components.WebView services (navigation, JS runtime, ... per page scope).
    /// </summary>
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        => services.AddBlazorWebView();
}
