using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one revenue center, by id only.</summary>
public class RevCenterRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
