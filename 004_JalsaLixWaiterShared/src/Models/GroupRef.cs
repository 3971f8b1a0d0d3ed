using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one item group, by id only.</summary>
public class GroupRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
