using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A report card that opens and closes from its title. Its lines take part in the surrounding
/// <see cref="ReportFrame"/>'s find box: <see cref="FindLines"/> names line i, whose element in
/// the body carries <c>data-rs-row="l{i}"</c>.
/// </summary>
public partial class CollapsibleCard : ComponentBase, ReportFrame.IIndexed, ReportPrint.IPrintable, IDisposable
{
    private readonly int _uid = ReportFrame.NewUid();
    private bool _expanded = true;
    private TaskCompletionSource? _rendered;

    [Inject] private ReportPrint Print { get; set; } = default!;
    [CascadingParameter] private ReportFrame? Frame { get; set; }

    [Parameter] public string? Title { get; set; }
    /// <summary>The name each line of the body is found by, in line order.</summary>
    [Parameter] public IReadOnlyList<string>? FindLines { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private bool Expanded => _expanded || Print.Active;

    protected override void OnInitialized()
    {
        Print.Register(this);
        Frame?.Add(this);
    }

    protected override void OnParametersSet() => Frame?.FindChanged();

    protected override void OnAfterRender(bool firstRender) => _rendered?.TrySetResult();

    string? ReportFrame.IIndexed.Key => null;
    string ReportFrame.IIndexed.Label => Title ?? "";
    int ReportFrame.IIndexed.Uid => _uid;

    IEnumerable<ReportFrame.IndexEntry> ReportFrame.IIndexed.Entries()
        => (FindLines ?? []).Select((text, i) => new ReportFrame.IndexEntry(i, text))
            .Where(e => !string.IsNullOrWhiteSpace(e.Text));

    async Task<string?> ReportFrame.IIndexed.RevealAsync(int line)
    {
        if (!_expanded) await RenderedAsync(() => _expanded = true);
        return $"#cc{_uid} [data-rs-row=\"l{line}\"]";
    }

    public Task PrintModeChangedAsync() => RenderedAsync(() => { });

    /// <summary>Applies a change and waits until the card has painted it.</summary>
    private Task RenderedAsync(Action change)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _rendered = done;
        _ = InvokeAsync(() => { change(); StateHasChanged(); });
        return done.Task;
    }

    public void Dispose()
    {
        Print.Unregister(this);
        Frame?.Remove(this);
    }
}
