using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one company, by id only.</summary>
public class CompanyRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
