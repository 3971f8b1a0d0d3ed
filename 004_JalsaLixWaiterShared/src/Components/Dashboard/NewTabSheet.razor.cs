/*
 * Shows a MudBlazor dialog in which the operator picks a dashboard template from a grid of
 * thumbnail cards. PickAsync opens the dialog with a catalogue and an optional built-in page name,
 * then waits for it to close. OnInitialized puts the matching template first and builds each
 * card's sketch layout once into _cards, which BuildRenderTree then draws. After the first render,
 * a JS module check switches the dialog to full screen on phones. A click, Enter or Space on a
 * card closes the dialog with that template, and Cancel closes it with no result.
 */
using JalsaLix.Waiter.Shared.Components.Support;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The dialog behind "New tab".  It shows the templates as thumbnails, and returns whichever
/// one the operator picks.
/// </summary>
public class NewTabSheet : ComponentBase
{
    /// <summary>
    /// The catalogue to choose from — <see cref="DashboardTemplates.All"/> unless the caller
    /// passes another.
    /// </summary>
    [Parameter] public IReadOnlyList<DashboardTemplate> Templates { get; set; } =
        DashboardTemplates.All;

    /// <summary>The built-in page the Dashboard is opening from, if any.</summary>
    [Parameter] public string? FromBuiltIn { get; set; }

    /// <summary>
    /// Set by the enclosing dialog when the sheet is shown through the dialog service. Pick, Cancel
    /// and the full-screen switch all act through it, so it must be present before any of them run.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>How the sheet is shown.</summary>
    public static DialogOptions Options => new()
    {
        CloseButton = true,
        MaxWidth = MaxWidth.Medium,
        FullWidth = true,
    };

    // -----------------------------------------------------------------------
    //  Opening it
    // -----------------------------------------------------------------------

    /// <summary>
    /// Opens the picker and returns the chosen template, or <see langword="null"/> if it was
    /// cancelled. This is what the Dashboard calls.
    /// </summary>
    public static async Task<DashboardTemplate?> PickAsync(
        IDialogService dialog,
        IReadOnlyList<DashboardTemplate> templates,
        string? fromBuiltIn = null)
    {
        // The inner await returns the dialog reference. The outer await on its Result finishes
        // only when the dialog closes by any route.
        var result = await (await dialog.ShowAsync<NewTabSheet>("New tab", new DialogParameters<NewTabSheet>
        {
            { x => x.Templates,   templates },
            { x => x.FromBuiltIn, fromBuiltIn },
        }, Options)).Result;

        // A template comes back only when the result is not cancelled and its data really is a
        // template. The close button and Cancel both give a cancelled result, which becomes null.
        return result is { Canceled: false } && result.Data is DashboardTemplate picked ? picked : null;
    }

    /// <summary>
    /// The templates to choose from, and what the thumbnails are drawn with.
    /// Computed once, when the sheet opens.
    ///
    /// When the Dashboard it is opening from belongs to one of those templates, that template
    /// is <em>first</em>.
    /// </summary>
    protected override void OnInitialized()
    {
        // Looks up the template that belongs to the built-in page. A null name, or a page with no
        // template, gives null.
        var own = DashboardTemplates.ForBuiltIn(FromBuiltIn);

        // Any built-in page other than "classic" that has a template is labelled "Reports". A null
        // label later switches the intro to the generic text.
        _fromName = own is null ? null : FromBuiltIn == "classic" ? "Classic" : "Reports";
        // The own template moves to the front only when it is in the catalogue. For example, [A,
        // B, C] with own B becomes [B, A, C]. Otherwise the order is kept as given.
        var ordered = own is not null && Templates.Contains(own)
            ? Templates.Where(t => t == own).Concat(Templates.Where(t => t != own))
            : Templates;

        // Sketch runs once per template here, so later re-renders reuse these layouts and do not
        // recompute them.
        _cards = (from t in ordered
                 select (t, t.Sketch()))
                .ToList();
    }

    private void Pick(DashboardTemplate template) => MudDialog.Close(DialogResult.Ok(template));

    private void OnCardKey(KeyboardEventArgs e, DashboardTemplate template)
    {
        // Enter and Space activate a card, as they would a native button, which fits its
        // role="button". Other keys do nothing.
        if (e.Key is "Enter" or " ") Pick(template);
    }

    [Inject] private IJSRuntime JS { get; set; } = default!;

    private string? _fromName;

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The phone check runs once, because the options only need changing on the first render.
        if (!firstRender) return;

        try
        {
            IJSObjectReference module = await JS.InvokeAsync<IJSObjectReference>("import",
                "./_content/JalsaLix.Waiter.Shared/editDialog.js");

            try
            {
                // Goes full screen only when the module reports a phone. Otherwise the Medium,
                // full-width options stay as they are.
                if (await module.InvokeAsync<bool>("isPhone"))
                    await MudDialog.SetOptionsAsync(Options with { FullScreen = true });
            }
            finally
            {
                // The finally block releases the module even if isPhone throws. The outer catch
                // then swallows that error.
                if (module is not null) await module.DisposeAsync();
            }
        }
        catch
        {
            // Fail safe: an unknown screen stays a centred card, which
            // works everywhere.
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddComponentParameter(3, "Typo", Typo.body2);
            content.AddComponentParameter(4, "Class", "nts-intro");
            content.AddAttribute(5, "ChildContent", (RenderFragment)(intro =>
            {
                // With a built-in name, the intro names the page. Without one, it uses the fixed
                // generic sentence.
                if (_fromName != null)
                {
                    intro.OpenElement(6, "span");
                    intro.AddContent(7, _fromName);
                    intro.AddContent(8, " is the same for everyone. Start a tab of your own from it, or from one of these.");
                    intro.CloseElement();
                }
                else
                {
                    intro.AddMarkupContent(9, "<span>Pick a ready-made tab — you'll see it with your venue's figures before you keep it.</span>");
                }
            }));
            content.CloseComponent();

            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "nts-howto");
            content.OpenComponent<HowItWorksVideo>(12);
            content.AddComponentParameter(13, "Src", "https://media.example/dashboard-tab-3.mp4");
            content.AddComponentParameter(14, "Poster", "https://media.example/dashboard-tab-3.jpg");
            content.AddComponentParameter(15, "Label", "Watch how (1:08)");
            content.AddComponentParameter(16, "Description", "How to make a Dashboard tab of your own");
            content.CloseComponent();
            content.CloseElement();

            content.OpenElement(17, "div");
            content.AddAttribute(18, "class", "nts-grid");
            content.AddAttribute(19, "role", "list");
            // Every card reuses sequence numbers 20–34 and no render key is set, so Blazor matches
            // cards by their position in the loop.
            foreach (var (template, layout) in _cards)
            {
                content.OpenElement(20, "div");
                content.AddAttribute(21, "class", "nts-card");
                content.AddAttribute(22, "role", "button");
                content.AddAttribute(23, "tabindex", "0");
                content.AddAttribute(24, "data-key", template.Key);
                content.AddAttribute(25, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(template)));
                content.AddAttribute(26, "onkeydown",
                    EventCallback.Factory.Create<KeyboardEventArgs>(this, k => OnCardKey(k, template)));

                content.OpenComponent<TabThumb>(27);
                content.AddComponentParameter(28, "Layout", layout);
                content.CloseComponent();

                content.OpenElement(29, "div");
                content.AddAttribute(30, "class", "nts-card__name");
                content.AddContent(31, template.Name);
                content.CloseElement();

                content.OpenElement(32, "div");
                content.AddAttribute(33, "class", "nts-card__blurb");
                content.AddContent(34, template.Blurb);
                content.CloseElement();

                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.AddAttribute(35, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(36);
            actions.AddComponentParameter(37, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(38, "ChildContent", (RenderFragment)(label => label.AddContent(39, "Cancel")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Stays empty until OnInitialized fills it, so a render before that draws an empty grid.
    /// </summary>
    private List<(DashboardTemplate, DashboardLayout)> _cards = new();
}
