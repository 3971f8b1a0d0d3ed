using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one department, by id only.</summary>
public class DepartmentRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
