/*
 * Builds a MudBlazor dialog by hand in the render tree. The body shows the title above a
 * ReportLinkPairPanel, which gets a link built from the share token plus the password and expiry
 * from Created. The footer holds a single Close button that closes the dialog through the cascaded
 * dialog instance.
 */
using System;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components
{
    /// <summary>
    /// Dialog wrapper around <see cref="ReportLinkPairPanel"/> — view / share the
    /// shared link + password as a single unit.
    /// </summary>
    public class ReportLinkPairDialog : ComponentBase
    {
        /// <summary>
        /// Cascaded by the enclosing MudBlazor dialog host; the Close button calls into it, so
        /// rendering this component outside a dialog leaves it unset.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

        /// <summary>The share link the host returned (token + password + expiry).</summary>
        [Parameter, EditorRequired] public ReportShareCreated Created { get; set; } = null!;

        /// <summary>Dialog title.</summary>
        [Parameter] public string Title { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            // The methods are passed as RenderFragment delegates, so MudDialog calls them with its
            // own builder when it renders each slot.
            builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
            builder.AddAttribute(11, "DialogActions", (RenderFragment)RenderDialogActions);
            builder.CloseComponent();
        }

        private void RenderDialogContent(RenderTreeBuilder content)
        {
            content.OpenComponent<MudText>(2);
            content.AddComponentParameter(3, "Typo", Typo.subtitle1);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(heading => heading.AddContent(5, Title)));
            content.CloseComponent();
            content.AddMarkupContent(6, "\r\n        ");

            content.OpenComponent<ReportLinkPairPanel>(7);
            // The link is derived from the token alone, so the password stays out of the URL and
            // is shown separately.
            content.AddComponentParameter(8, "Link", ReportShares.LinkForToken(Created.Token));
            // A null password is passed on as an empty string.
            content.AddComponentParameter(9, "Password", Created.Password ?? "");
            content.AddComponentParameter(10, "ExpiresUtc", (DateTimeOffset?)Created.ExpiresUtc);
            content.CloseComponent();
        }

        private void RenderDialogActions(RenderTreeBuilder actions)
        {
            actions.OpenComponent<MudButton>(12);
            actions.AddComponentParameter(13, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            actions.AddAttribute(14, "ChildContent", (RenderFragment)(label => label.AddContent(15, "Close")));
            actions.CloseComponent();
        }
    }
}
