using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>A custom report filter's reference to one item, by id only.</summary>
public class ArticleRef
{
    [JsonPropertyName("id")] public Guid Id { get; set; }
}
