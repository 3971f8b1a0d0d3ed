// Stand-in for RootComponent of Microsoft.AspNetCore.Components.WebView.Maui, which is not served
// on NuGet for plain net10.0 (it comes only with the MAUI workload's platform targets).
namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>
/// A Razor component the web view renders into the element its selector names, e.g. Routes into
/// "#app" (MainPage.xaml).
/// </summary>
public class RootComponent
{
    /// <summary>The CSS selector of the element on the host page the component renders into.</summary>
    public string? Selector { get; set; }

    /// <summary>The component's type.</summary>
    public Type? ComponentType { get; set; }
}
