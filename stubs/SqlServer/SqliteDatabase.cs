// Stand-in for SQL Server: runs the T-SQL that the program sends on one SQLite database held in memory,
// translating only what the project's SQL uses and SQLite lacks.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public enum ColumnKind { Int, Float, Bit, DateTime, Text }

/// <summary>One statement's outcome: a result set (Columns set) or the rows it changed.</summary>
public sealed class StatementResult
{
    public List<(string Name, ColumnKind Kind)>? Columns { get; init; }
    public List<object?[]> Rows { get; } = [];
    public int Count { get; init; }
}

public sealed record Outcome(List<StatementResult> Results, string? Error);

public sealed class SqliteDatabase : IDisposable
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    /// <summary>
    /// Every client shares this one in-memory connection, so session state such as temporary tables
    /// and open transactions is shared across connections, unlike SQL Server, which keeps it per
    /// session.
    /// </summary>
    private readonly SqliteConnection _connection = new("Data Source=:memory:");
    private readonly Dictionary<string, string> _procedures = new(StringComparer.OrdinalIgnoreCase);
    private readonly Lock _lock = new();

    public SqliteDatabase()
    {
        _connection.Open();
        // GETDATE gives the local time as text in DateFormat, not a datetime value as SQL Server's
        // GETDATE does.
        _connection.CreateFunction("GETDATE", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture), isDeterministic: false);
        Execute("PRAGMA foreign_keys = ON", new Dictionary<string, object?>());
    }

    /// <summary>Runs a T-SQL script whose batches are separated by GO lines.</summary>
    public void RunScript(string script)
    {
        foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            var error = Execute(batch, new Dictionary<string, object?>()).Error;
            if (error is not null)
            {
                throw new InvalidOperationException($"{error}\n{batch}");
            }
        }
    }

    public Outcome CallProcedure(string name, Dictionary<string, object?> parameters)
    {
        return _procedures.TryGetValue(name, out var body)
            ? Run(body, parameters)
            : new Outcome([], $"Could not find stored procedure '{name}'.");
    }

    public Outcome Execute(string sql, Dictionary<string, object?> parameters)
    {
        // Schema prefixes are dropped, so all objects share one namespace, unlike SQL Server,
        // where schemas keep them apart.
        sql = Regex.Replace(sql, @"\b(ItGov\.)?dbo\.|\[dbo\]\.", "", Options);
        sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\(\)", "last_insert_rowid()", Options);
        sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
        var procedure = Regex.Match(sql, @"^\s*(?:--[^\n]*\s*)*CREATE\s+PROC(?:EDURE)?\s+\[?(\w+)\]?.*?\bAS\s+(?:BEGIN\b(.*)\bEND\W*|(.*))$", Options);
        if (!procedure.Success)
        {
            return Run(sql, parameters);
        }
        lock (_lock)
        {
            // Redefining a procedure silently replaces its body, whereas SQL Server's CREATE
            // PROCEDURE fails when an object of that name already exists.
            _procedures[procedure.Groups[1].Value] = procedure.Groups[2].Success ? procedure.Groups[2].Value : procedure.Groups[3].Value;
        }
        return new Outcome([], null);
    }

    // Runs translated SQL; each SELECT gives a result set, and the rows changed between them give a count.
    private Outcome Run(string sql, Dictionary<string, object?> parameters)
    {
        var results = new List<StatementResult>();
        lock (_lock)
        {
            try
            {
                using var command = _connection.CreateCommand();
                command.CommandText = sql;
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                }
                using var reader = command.ExecuteReader();
                var changed = -1;
                void CountChanges()
                {
                    if (reader.RecordsAffected != changed)
                    {
                        results.Add(new StatementResult { Count = reader.RecordsAffected - Math.Max(changed, 0) });
                        changed = reader.RecordsAffected;
                    }
                }
                do
                {
                    CountChanges();
                    if (reader.FieldCount > 0)
                    {
                        results.Add(ReadResultSet(reader));
                    }
                } while (reader.NextResult());
                CountChanges();
                return new Outcome(results, null);
            }
            catch (Exception e) when (e is SqliteException or InvalidOperationException or FormatException)
            {
                return new Outcome(results, e.Message);
            }
        }
    }

    // One type per column for the whole result set: BIT and DATETIME from the declared type, else from the values.
    private static StatementResult ReadResultSet(SqliteDataReader reader)
    {
        var rows = new List<object?[]>();
        while (reader.Read())
        {
            var row = new object?[reader.FieldCount];
            for (var i = 0; i < row.Length; i++)
            {
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            rows.Add(row);
        }
        var columns = new List<(string, ColumnKind)>();
        for (var i = 0; i < reader.FieldCount; i++)
        {
            var declared = reader.GetDataTypeName(i).ToUpperInvariant();
            var kind = declared.StartsWith("BIT") ? ColumnKind.Bit
                : declared.StartsWith("DATETIME") ? ColumnKind.DateTime
                : rows.Any(r => r[i] is string or byte[]) || rows.All(r => r[i] is null) ? ColumnKind.Text
                : rows.Any(r => r[i] is double) ? ColumnKind.Float
                : ColumnKind.Int;
            columns.Add((reader.GetName(i), kind));
            foreach (var row in rows.Where(r => r[i] is not null))
            {
                row[i] = kind switch
                {
                    ColumnKind.Text => Convert.ToString(row[i], CultureInfo.InvariantCulture),
                    ColumnKind.Float => Convert.ToDouble(row[i], CultureInfo.InvariantCulture),
                    ColumnKind.DateTime => DateTime.Parse((string)row[i]!, CultureInfo.InvariantCulture),
                    _ => Convert.ToInt64(row[i], CultureInfo.InvariantCulture),
                };
            }
        }
        var result = new StatementResult { Columns = columns };
        result.Rows.AddRange(rows);
        return result;
    }

    public void Dispose() => _connection.Dispose();
}
