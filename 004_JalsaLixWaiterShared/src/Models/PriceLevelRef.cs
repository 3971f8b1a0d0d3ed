using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one price level, by id only.</summary>
public class PriceLevelRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
