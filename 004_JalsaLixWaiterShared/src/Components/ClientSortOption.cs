using System;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>A named sort order for a client-paged entity grid. The dropdown
/// lists the <see cref="Label"/>; <see cref="Selector"/> yields the sort key.</summary>
public sealed record ClientSortOption<T>(string Label, Func<T, object> Selector);
