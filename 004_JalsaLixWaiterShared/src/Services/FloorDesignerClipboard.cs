using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// In-memory clipboard shared between designer page instances. Holds its own
/// copy of the selection and counts the pastes made since it was set.
/// </summary>
public class FloorDesignerClipboard
{
    public List<FloorElement_Api> Items { get; private set; } = new();
    public int PasteCount { get; set; }
    public bool HasContent => Items.Count > 0;

    public void Set(IEnumerable<FloorElement_Api> items)
    {
        Items = items.ToList();
        PasteCount = 0;
    }
}
