/*
 * Declares the Dapper-based data-access contract. Each method takes a command string and an
 * optional name-to-value parameter dictionary, and covers single results, lists, multiple result
 * sets, multi-mapped rows or affected-row counts.
 */
using Dapper;
using System.Data;

namespace Evaluaciones.Interfaces;

public interface IBaseRepository
{
    /// <summary>
    /// Most overloads default commandType to StoredProcedure, so command is a procedure name unless
    /// Text is passed. ExecuteNonQueryAsync defaults to Text instead.
    /// </summary>
    Task<IEnumerable<T>> ExecuteQueryAsync<T>(string command, Dictionary<string, object> parameters = null,
        CommandType commandType = CommandType.StoredProcedure);
    Task<IEnumerable<T>> ExecuteStoredProcedureAsync<T>(string command,
        Dictionary<string, object>? parameters = null, CommandType commandType = CommandType.StoredProcedure);
    Task<T>? ExecuteSimpleStoredProcedureAsync<T>(string command, Dictionary<string, object>? parameters = null,
        CommandType commandType = CommandType.StoredProcedure);
    /// <summary>
    /// mapFunction receives Dapper's GridReader and reads the result sets in the order the command
    /// returns them.
    /// </summary>
    Task<TResult> ExecuteQueryMultipleAsync<TResult>(string command, Dictionary<string, object> parameters,
        Func<SqlMapper.GridReader, Task<TResult>> mapFunction, CommandType commandType = CommandType.StoredProcedure);
    Task<int> ExecuteNonQueryAsync(string command, Dictionary<string, object>?
        parameters = null, CommandType commandType = CommandType.Text);
    /// <summary>
    /// In Dapper multi-mapping, splitOn names the column where the T2 columns begin. The map
    /// combines each T1 with its T2 and returns the T1.
    /// </summary>
    Task<IEnumerable<T1>> ExecuteStoredProcedureAsync<T1, T2>(string command,
        Func<T1, T2, T1> map, string splitOn, Dictionary<string, object>? parameters = null);
}
