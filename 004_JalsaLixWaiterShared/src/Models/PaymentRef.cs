using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one payment type, by id only.</summary>
public class PaymentRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
