/*
 * Shows who has opened one report share link, using data fetched from the Directory through
 * DirectorySitesService. OnInitializedAsync makes a single call by Share.Id and stores either the
 * list of views or an error message. Until that call finishes, both fields are null and the
 * content shows a spinner. After that it shows a warning, a "nobody yet" line or a table of views.
 * The share's title and period stay at the top in every state.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

// The who-viewed list for one share link, read from the Directory. Gone says the link went with its views.
public class ReportShareViewsDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private DirectorySitesService DirSites { get; set; } = default!;

    /// <summary>
    /// Required, and read without a null check both in OnInitializedAsync and while rendering.
    /// </summary>
    [Parameter, EditorRequired] public ReportShareInfo Share { get; set; } = default!;

    private List<ReportShareView>? _views;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        var call = await DirSites.GetReportShareViewsAsync(Share.Id);
        // A failure is turned into text by status. NotSignedIn and Gone get fixed explanations.
        // Any other status shows the service's own error, or a connection hint when it gives none.
        if (call.Ok) _views = call.Value;
        else _error = call.Status switch
        {
            DirectoryCallStatus.NotSignedIn => "Your two-step sign-in doesn't survive a page refresh. Sign out and in again, then generate the report and share it.",
            DirectoryCallStatus.Gone        => "This link is gone; its views went with it.",
            _                               => call.Error ?? "Couldn't reach the Directory — check the connection and try again.",
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder b)
    {
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.subtitle2);
        b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(3, Share.Title)));
        b.CloseComponent();
        b.OpenComponent<MudText>(4);
        b.AddComponentParameter(5, "Typo", Typo.caption);
        b.AddComponentParameter(6, "Style", "opacity:0.8;");
        b.AddComponentParameter(7, "Class", "d-block mb-2");
        b.AddAttribute(8, "ChildContent", (RenderFragment)(t => t.AddContent(9, Share.Period)));
        b.CloseComponent();

        // Blazor renders once while OnInitializedAsync is still awaiting, and at that point both
        // fields are null, so this branch draws the loading spinner.
        if (_views == null && _error == null)
        {
            b.OpenComponent<MudProgressCircular>(10);
            b.AddComponentParameter(11, "Size", Size.Small);
            b.AddComponentParameter(12, "Indeterminate", true);
            b.CloseComponent();
            return;
        }
        // An error replaces the list entirely, and the early return keeps the table from being
        // drawn.
        if (_error != null)
        {
            b.OpenComponent<MudAlert>(13);
            b.AddComponentParameter(14, "Severity", Severity.Warning);
            b.AddComponentParameter(15, "Variant", Variant.Outlined);
            b.AddComponentParameter(16, "Dense", true);
            b.AddAttribute(17, "ChildContent", (RenderFragment)(t => t.AddContent(18, _error)));
            b.CloseComponent();
            return;
        }
        // An empty list gets a plain message instead of an empty table.
        if (_views!.Count == 0)
        {
            b.OpenComponent<MudText>(19);
            b.AddComponentParameter(20, "Typo", Typo.body2);
            b.AddAttribute(21, "ChildContent", (RenderFragment)(t => t.AddContent(22, "Nobody has opened it yet.")));
            b.CloseComponent();
            return;
        }

        b.OpenComponent<MudSimpleTable>(23);
        b.AddComponentParameter(24, "Dense", true);
        b.AddComponentParameter(25, "Class", "report-share-views");
        b.AddAttribute(26, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(27, "tbody");
            foreach (var view in _views)
            {
                table.OpenElement(28, "tr");
                table.OpenElement(29, "td");
                // An anonymous view has no user to show, so a fixed label explaining the access
                // method is shown in place of UserName.
                table.AddContent(30, view.Anonymous ? "Anonymous (link and password)" : view.UserName);
                table.CloseElement();
                table.OpenElement(31, "td");
                table.AddAttribute(32, "style", "white-space:nowrap; text-align:right;");
                // The stored UTC time is shifted to local time and printed with "g", the current
                // culture's short date and short time.
                table.AddContent(33, view.CreatedUtc.ToLocalTime().ToString("g"));
                table.CloseElement();
                table.CloseElement();
            }
            table.CloseElement();
        }));
        b.CloseComponent();
    }

    private void BuildActions(RenderTreeBuilder b)
    {
        b.OpenComponent<MudButton>(0);
        // Close passes no result, since this dialog only displays data.
        b.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
        b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(3, "Close")));
        b.CloseComponent();
    }
}
