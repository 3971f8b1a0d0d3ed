using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The body of a report's web view: its tiles and blocks (<see cref="ChildContent"/>), a find
/// box over the names the blocks offer (<see cref="SectionTable{T}.IndexBy"/>) that scrolls to
/// the row picked, and a warning when a section of the reply could not be read, so a block
/// that failed to read is not taken for a period without trade.
/// </summary>
public partial class ReportFrame : ComponentBase, IReportFindable
{
    /// <summary>What a block gives the find box.</summary>
    public interface IIndexed
    {
        /// <summary>Blocks with the same key share one heading.</summary>
        string? Key { get; }
        string Label { get; }
        int Uid { get; }
        IEnumerable<IndexEntry> Entries();
        /// <summary>Makes the line visible and returns a CSS selector of its element; null when it is gone.</summary>
        Task<string?> RevealAsync(int line);
    }

    /// <summary>One name in a block, and the line it leads to.</summary>
    public sealed record IndexEntry(int Line, string Text);

    /// <summary>More than this many matches is no help; the box asks for more letters.</summary>
    private const int MaxFound = 50;

    /// <summary>Numbers the blocks of all frames, for element ids and find keys that never repeat on a page.</summary>
    private static int _lastUid;

    internal static int NewUid() => Interlocked.Increment(ref _lastUid);

    private readonly List<IIndexed> _blocks = [];
    private bool _findShown;
    private FindRow? _picked;

    [Inject] private IScrollManager Scroll { get; set; } = default!;

    [Parameter] public CustomReportResponse? Report { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal void Add(IIndexed block) => _blocks.Add(block);

    internal void Remove(IIndexed block)
    {
        _blocks.Remove(block);
        FindChanged();
    }

    /// <summary>Repaints only when the box comes or goes, so the blocks' own repaints do not loop.</summary>
    public void FindChanged()
    {
        var shown = _blocks.Any(b => b.Entries().Any());
        if (shown == _findShown) return;
        _findShown = shown;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>The blocks under their headings: a shared key joins blocks under the first one's label.</summary>
    private IEnumerable<(string Label, IIndexed Block)> Headed()
    {
        var labels = new Dictionary<string, string>();
        foreach (var b in _blocks)
        {
            var label = b.Label;
            if (b.Key is { } key)
            {
                if (labels.TryGetValue(key, out var first)) label = first;
                else labels[key] = label;
            }
            yield return (label, b);
        }
    }

    public IReadOnlyList<FindRow> Find(string q)
    {
        if (string.IsNullOrWhiteSpace(q)) return [];
        q = q.Trim();
        return Headed()
            .SelectMany(h => h.Block.Entries()
                .Where(e => e.Text.Contains(q, StringComparison.CurrentCultureIgnoreCase))
                .Select(e => new FindRow($"{h.Block.Uid}:{e.Line}", $"{e.Text} — {h.Label}")))
            .Take(MaxFound)
            .ToList();
    }

    /// <summary>The jump's element is given as a CSS selector: a block's row may carry no id of its own.</summary>
    public async Task<RowJump> PrepareRowJumpAsync(string rowKey)
        => Locate(rowKey) is { } at ? new RowJump(await at.Block.RevealAsync(at.Line)) : new RowJump(null);

    public string Describe(string rowKey)
    {
        if (Locate(rowKey) is not { } at) return "";
        var label = Headed().First(h => h.Block == at.Block).Label;
        var text = at.Block.Entries().FirstOrDefault(e => e.Line == at.Line)?.Text;
        return text is null ? label : $"{label} › {text}";
    }

    private (IIndexed Block, int Line)? Locate(string rowKey)
    {
        var parts = rowKey.Split(':');
        if (parts.Length != 2 || !int.TryParse(parts[0], out var uid) || !int.TryParse(parts[1], out var line)) return null;
        var block = _blocks.FirstOrDefault(b => b.Uid == uid);
        return block is null ? null : (block, line);
    }

    private Task<IEnumerable<FindRow>> SearchAsync(string text, CancellationToken _)
        => Task.FromResult<IEnumerable<FindRow>>(Find(text));

    private async Task JumpAsync(FindRow? row)
    {
        _picked = null;
        if (row is null) return;
        var jump = await PrepareRowJumpAsync(row.RowKey);
        if (jump.ElementId is { } selector) await Scroll.ScrollIntoViewAsync(selector, ScrollBehavior.Smooth);
    }

    /// <summary>Sections the reply carried but this build cannot read. A section left out is no
    /// problem: a service sends only the sections it has.</summary>
    private string? Problems()
    {
        if (Report is null) return null;
        var bad = Report.CheckSections().Unparseable;
        return bad.Count == 0 ? null
            : "These parts of the report could not be read: "
              + string.Join(", ", bad.Select(u => u.Error is null ? u.Name : $"{u.Name} ({u.Error})")) + ".";
    }
}
