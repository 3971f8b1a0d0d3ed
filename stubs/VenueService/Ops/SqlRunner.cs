// Stand-in for the venue POS service (see Program.cs). The SQL runner, over the stand-in's own data only.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using JalsaLix.ApiContracts;
using Microsoft.Data.Sqlite;

namespace VenueService;

/// <summary>
/// The SQL runner, against the stand-in's own data and nothing else: every back-office table is
/// copied into a private in-memory SQLite database (one table per DTO, e.g. Discount, one column
/// per property; lists and objects as JSON text), the SQL runs there in a transaction, and only a
/// committed write is read back into the tables. People and sign-ins are not in it.
/// </summary>
public static partial class SqlRunner
{
    [GeneratedRegex(@"^\s*(drop|truncate|alter)\b", RegexOptions.IgnoreCase | RegexOptions.Multiline)]
    private static partial Regex Destructive();

    [GeneratedRegex(@"^\s*(update|delete)\b(?![\s\S]*\bwhere\b)", RegexOptions.IgnoreCase)]
    private static partial Regex NoWhere();

    public static Reply Run(OpCall call)
    {
        var req = call.Body<SqlRequest_Api>();
        if (string.IsNullOrWhiteSpace(req.Sql)) return Reply.Refuse(400, "There is no SQL to run.");
        if (!req.Force && Destructive().IsMatch(req.Sql))
            return Reply.Refuse(400, "DROP, TRUNCATE and ALTER are refused unless Force is on.");
        if (!req.Force && NoWhere().IsMatch(req.Sql))
            return Reply.Refuse(400, "An UPDATE or DELETE without WHERE is refused unless Force is on.");
        if (req.Commit && !call.Store.Granted(call.Caller!, Rights.Write))
            return Reply.Refuse(403, "Not allowed: committing needs the right to change data.");

        using var db = new SqliteConnection("Data Source=:memory:");
        db.Open();
        var tables = call.Store.Tables.ToList();
        foreach (var t in tables) Copy(db, t);

        using var tx = db.BeginTransaction();
        var result = new SqlResult_Api();
        try
        {
            using var cmd = db.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = req.Sql;
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount > 0)
                {
                    var rows = new JsonArray();
                    while (reader.Read())
                    {
                        var row = new JsonObject();
                        for (var i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : JsonValue.Create(reader.GetValue(i));
                        rows.Add(row);
                    }
                    result.IsSelect = true;
                    result.RowCount = rows.Count;
                    result.RowsJson = rows.ToJsonString(Wire.Json);
                }
                while (reader.NextResult()) { }
                result.AffectedRows = Math.Max(0, reader.RecordsAffected);
            }
            if (result.IsSelect || !req.Commit) { tx.Rollback(); return Reply.Ok(result); }
            tx.Commit();
        }
        catch (SqliteException ex)
        {
            return Reply.Refuse(400, "SQL error: " + ex.Message);
        }

        // Read every table back before changing any, so a row that no longer fits changes nothing.
        var back = new List<(EntityTable Table, List<object> Rows)>();
        foreach (var t in tables)
        {
            try { back.Add((t, ReadBack(db, t))); }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException or SqliteException or FormatException)
            {
                return Reply.Refuse(400, $"The change was not kept: {Name(t)} no longer reads as its rows ({ex.Message}).");
            }
        }
        foreach (var (t, rows) in back)
        {
            foreach (var id in t.Rows.Select(t.Meta.IdOf).ToList()) t.Remove(id);
            foreach (var row in rows) { t.Meta.FillReferenceNames(row, call.Store.NameOf); t.Put(row); }
        }
        result.Committed = true;
        call.Store.Log(call.Caller, "Run SQL", req.Sql.Length > 200 ? req.Sql[..200] : req.Sql, $"{result.AffectedRows} rows");
        return Reply.Ok(result);
    }

    private static string Name(EntityTable t) => t.Meta.Type.Name.Replace("_Api", "");

    private static PropertyInfo[] Columns(EntityTable t)
        => t.Meta.Type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();

    private static bool IsText(Type type) => type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime);

    private static bool IsNumber(Type type) => type.IsPrimitive || type == typeof(decimal);

    private static void Copy(SqliteConnection db, EntityTable t)
    {
        var cols = Columns(t);
        using (var create = db.CreateCommand())
        {
            create.CommandText = $"CREATE TABLE \"{Name(t)}\" ({string.Join(", ", cols.Select(c => $"\"{c.Name}\" {SqlType(c.PropertyType)}"))})";
            create.ExecuteNonQuery();
        }
        foreach (var row in t.Rows)
        {
            using var insert = db.CreateCommand();
            insert.CommandText = $"INSERT INTO \"{Name(t)}\" VALUES ({string.Join(", ", cols.Select((_, i) => "$p" + i))})";
            for (var i = 0; i < cols.Length; i++)
            {
                var v = cols[i].GetValue(row);
                var type = Nullable.GetUnderlyingType(cols[i].PropertyType) ?? cols[i].PropertyType;
                insert.Parameters.AddWithValue("$p" + i, v switch
                {
                    null => DBNull.Value,
                    Guid g => g.ToString(),
                    bool b => b ? 1 : 0,
                    decimal d => (double)d,
                    ulong u => (long)u,
                    _ when IsText(type) || IsNumber(type) => v,
                    _ => JsonSerializer.Serialize(v, cols[i].PropertyType, Wire.Json),
                });
            }
            insert.ExecuteNonQuery();
        }
    }

    private static string SqlType(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type == typeof(decimal) || type == typeof(double) || type == typeof(float) ? "REAL"
            : type.IsPrimitive ? "INTEGER" : "TEXT";
    }

    private static List<object> ReadBack(SqliteConnection db, EntityTable t)
    {
        var cols = Columns(t).ToDictionary(c => c.Name);
        using var cmd = db.CreateCommand();
        cmd.CommandText = $"SELECT * FROM \"{Name(t)}\" ORDER BY rowid";
        using var reader = cmd.ExecuteReader();
        var rows = new List<object>();
        var ids = new HashSet<Guid>();
        while (reader.Read())
        {
            var node = new JsonObject();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                if (!cols.TryGetValue(reader.GetName(i), out var col) || reader.IsDBNull(i)) continue;
                var type = Nullable.GetUnderlyingType(col.PropertyType) ?? col.PropertyType;
                node[col.Name] = type == typeof(bool) ? JsonValue.Create(reader.GetInt64(i) != 0)
                    : IsText(type) ? JsonValue.Create(reader.GetString(i))
                    : IsNumber(type) ? JsonValue.Create(reader.GetValue(i))
                    : JsonNode.Parse(reader.GetString(i));
            }
            var row = node.Deserialize(t.Meta.Type, Wire.Json)!;
            if (!ids.Add(t.Meta.IdOf(row)) || t.Meta.IdOf(row) == Guid.Empty)
                throw new InvalidOperationException($"every row needs its own {t.Meta.Id.Name}");
            rows.Add(row);
        }
        return rows;
    }
}
