using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The body of a dashboard panel, around its content: a spinner until the first load, the error
/// with a retry when that load failed, and the content once loaded. A refresh that fails after a
/// good load keeps the figures and says how old they are, rather than blanking the card.
/// </summary>
public class PanelBody : ComponentBase
{
    [Parameter] public bool Loaded { get; set; }
    [Parameter] public string? Error { get; set; }
    [Parameter] public int? Status { get; set; }
    /// <summary>When the shown figures were fetched.</summary>
    [Parameter] public DateTime? Fetched { get; set; }
    [Parameter] public EventCallback OnRetry { get; set; }
    /// <summary>What the panel shows, for the texts ("today's sales", "tax").</summary>
    [Parameter] public string Noun { get; set; } = "data";
    [Parameter] public string? Class { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Loaded && Error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(0);
            builder.AddComponentParameter(1, "Error", Error);
            builder.AddComponentParameter(2, "Status", Status);
            builder.AddComponentParameter(3, "Context", "load " + Noun);
            builder.AddComponentParameter(4, "Dense", true);
            builder.AddComponentParameter(5, "OnRetry", OnRetry);
            builder.CloseComponent();
            return;
        }

        if (!Loaded)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex align-center");
            builder.AddAttribute(8, "style", "gap:8px;");
            builder.OpenComponent<MudProgressCircular>(9);
            builder.AddComponentParameter(10, "Size", Size.Small);
            builder.AddComponentParameter(11, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(12);
            builder.AddComponentParameter(13, "Typo", Typo.caption);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(t => t.AddContent(15, $"Loading {Noun}…")));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (Error is not null)
        {
            // A failed refresh: the figures below are the last good ones.
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "d-flex align-center mb-1");
            builder.AddAttribute(18, "style", "gap:4px;");
            builder.OpenComponent<MudText>(19);
            builder.AddComponentParameter(20, "Typo", Typo.caption);
            builder.AddComponentParameter(21, "Color", Color.Warning);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(t => t.AddContent(23,
                $"Couldn't refresh {Noun}" + (Fetched is { } at ? $" — figures from {at:t}." : "."))));
            builder.CloseComponent();
            if (OnRetry.HasDelegate)
            {
                builder.OpenComponent<MudButton>(24);
                builder.AddComponentParameter(25, "Size", Size.Small);
                builder.AddComponentParameter(26, "Variant", Variant.Text);
                builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetry));
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(t => t.AddContent(29, "Retry")));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", Class);
        builder.AddContent(32, ChildContent);
        builder.CloseElement();
    }
}
