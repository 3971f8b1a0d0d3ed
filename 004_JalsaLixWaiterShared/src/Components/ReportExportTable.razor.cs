/*
 * Registers itself with the injected ReportExport service when initialized, builds an export block
 * from its rows when Export is called, unregisters when disposed, and renders only a hidden span
 * carrying its registration id.
 */
using JalsaLix.Waiter.Shared.Services;
using static JalsaLix.Waiter.Shared.Services.ReportExport;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components;

public class ReportExportTable<T> : ComponentBase, IExportable, IDisposable
{
    private int _id;

    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Caption { get; set; }
    [Parameter, EditorRequired] public IReadOnlyList<T> Items { get; set; } = Array.Empty<T>();
    [Parameter, EditorRequired] public IReadOnlyList<SectionColumn<T>> Columns { get; set; } = Array.Empty<SectionColumn<T>>();
    [Parameter] public bool Header { get; set; } = true;
    [Parameter] public Func<T, bool>? Strong { get; set; }

    [Inject] private ReportExport Exports { get; set; } = default!;

    /// <summary>
    /// The returned id is kept so that Dispose removes this same entry and the rendered span can
    /// carry it.
    /// </summary>
    protected override void OnInitialized() => _id = Exports.Register(this);

    /// <summary>
    /// An empty Items list yields null rather than an empty block.
    /// </summary>
    public ExportBlock? Export() => Items.Count == 0 ? null : SectionExport.Build(Title, Caption, Items, Columns, header: Header, strong: Strong);

    public void Dispose() => Exports.Unregister(_id);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "hidden");
        // The span shows the registration id as its data-rx attribute.
        builder.AddAttribute(2, "data-rx", _id);
        builder.CloseElement();
    }
}
