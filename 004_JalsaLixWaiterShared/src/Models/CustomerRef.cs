using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one customer, by id only.</summary>
public class CustomerRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
