using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one cash register, by id only.</summary>
public class CashRegisterRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
