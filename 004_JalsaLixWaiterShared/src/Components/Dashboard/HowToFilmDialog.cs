/*
 * Opens a closable, full-width, medium-size MudBlazor dialog and fills it with a HowItWorksVideo
 * that starts open. The dialog instance arrives as a cascading parameter, and the video's hide
 * callback closes that instance, so hiding the video also dismisses the dialog.
 */
using System.Threading.Tasks;
using JalsaLix.Waiter.Shared.Components.Support;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Host for HowItWorksVideo inside a MudDialog.
/// </summary>
public class HowToFilmDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing MudDialog; the hide callback depends on it being set.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// The returned task finishes when the dialog is shown, not when it closes.
    /// </summary>
    public static Task ShowAsync(IDialogService dialog) =>
        dialog.ShowAsync<HowToFilmDialog>("Make a tab of your own", new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
        });

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<HowItWorksVideo>(2);
            __builder2.AddComponentParameter(3, "StartOpen", true);
            // The null-forgiving operator means this callback fails if the component is rendered
            // outside a dialog.
            __builder2.AddComponentParameter(4, "OnHide", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(EventCallback.Factory.Create(this, () => MudDialog!.Close())));
            __builder2.AddComponentParameter(5, "Src", "https://media.example/dashboard-tab-3.mp4");
            __builder2.AddComponentParameter(6, "Poster", "https://media.example/dashboard-tab-3.jpg");
            __builder2.AddComponentParameter(7, "Label", "Watch how (1:08)");
            __builder2.AddComponentParameter(8, "Description", "How to make a Dashboard tab of your own");
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
