using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one user, by id only.</summary>
public class UserRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
