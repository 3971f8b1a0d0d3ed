/*
 * Renders a faded, centred column of captions: the web build line, the POS version, a directory
 * line when DebugDirectory yields one, and a privacy link that opens the policy in a dialog
 * instead of navigating away. The build line is built once per process from AppVersionInfo and
 * DevHost and reused on every render.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class AppVersionFooter : ComponentBase
{
    /// <summary>The app privacy policy page.</summary>
    internal const string PrivacyUrl = "https://pos-vendor.example/privacy";

    // The privacy link opens the in-app copy of the policy.
    [Inject] IDialogService Dialogs { get; set; } = null!;

    private Task OpenPrivacyAsync() => PrivacyPolicyDialog.ShowAsync(Dialogs);

    // Computed once per app instance — the browser bundle changes with every
    // deploy, so this naturally becomes the "current" line after a reload.
    private static readonly string WebLine = BuildWebLine();

    private static string BuildWebLine()
    {
        var build = AppVersionInfo.BuildNumber;
        var date = AppVersionInfo.BuildDate;
        // A blank or whitespace build number reads as a local build; for example build "42" with a
        // blank date gives "Web build 42", and a blank build gives "Web local build".
        var line = string.IsNullOrWhiteSpace(build) ? "Web local build" : "Web build " + build;
        if (!string.IsNullOrWhiteSpace(date))
            line += " · " + date;
        // The DEV marker always goes last, after any date.
        return DevHost.IsActive ? line + " · DEV" : line;
    }

    private static string? DebugDirectory => null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column align-center");
        builder.AddAttribute(2, "style", "opacity:0.5;");

        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.caption);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, WebLine)));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(8);
        builder.AddComponentParameter(9, "Typo", Typo.caption);
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(text =>
        {
            text.AddContent(11, "POS v");
            text.AddContent(12, AppVersionInfo.PosVersion);
        }));
        builder.CloseComponent();

        // The pattern binds the value to a local that the lambda below captures; when it is null
        // no line is rendered.
        if (DebugDirectory is { } directory)
        {
            builder.OpenComponent<MudText>(13);
            builder.AddComponentParameter(14, "Typo", Typo.caption);
            builder.AddComponentParameter(15, "Class", "debug-directory");
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(17, "Directory: ");
                text.AddContent(18, directory);
            }));
            builder.CloseComponent();
        }

        builder.OpenElement(19, "a");
        builder.AddAttribute(20, "href", PrivacyUrl);
        builder.AddAttribute(21, "class", "mud-typography mud-link mud-inherit-text mud-link-underline-always mud-typography-caption privacy-link");
        // The click opens the dialog, and the prevent-default flag on the next line stops the
        // browser from following href, so the external page is not loaded on click.
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPrivacyAsync));
        builder.AddEventPreventDefaultAttribute(23, "onclick", true);
        builder.AddContent(24, "Privacy policy");
        builder.CloseElement();

        builder.CloseElement();
    }
}
