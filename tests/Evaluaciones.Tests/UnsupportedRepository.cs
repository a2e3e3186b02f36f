/*
 * Fakes for rule tests derive from this class and override only the repository calls their service
 * should make. Any other call throws NotSupportedException with the command name, and it throws at
 * the call itself, not in a returned task, so the test stops and shows which command was reached.
 */
using System.Data;
using Dapper;
using Evaluaciones.Interfaces;

namespace Evaluaciones.Tests;

/// <summary>An IBaseRepository that supports no call; a rule test's fake overrides the calls its service makes.</summary>
public abstract class UnsupportedRepository : IBaseRepository
{
    /// <summary>
    /// An override must match these signatures and defaults, including ExecuteQueryAsync's
    /// non-nullable parameters and its StoredProcedure default.
    /// </summary>
    public virtual Task<IEnumerable<T>> ExecuteQueryAsync<T>(string command, Dictionary<string, object> parameters = null!, CommandType commandType = CommandType.StoredProcedure) => throw new NotSupportedException(command);
    public virtual Task<IEnumerable<T>> ExecuteStoredProcedureAsync<T>(string command, Dictionary<string, object>? parameters = null, CommandType commandType = CommandType.StoredProcedure) => throw new NotSupportedException(command);
    public virtual Task<T>? ExecuteSimpleStoredProcedureAsync<T>(string command, Dictionary<string, object>? parameters = null, CommandType commandType = CommandType.StoredProcedure) => throw new NotSupportedException(command);
    public virtual Task<TResult> ExecuteQueryMultipleAsync<TResult>(string command, Dictionary<string, object> parameters, Func<SqlMapper.GridReader, Task<TResult>> mapFunction, CommandType commandType = CommandType.StoredProcedure) => throw new NotSupportedException(command);
    /// <summary>
    /// Unlike the other members, this one defaults to CommandType.Text; DeleteResultsTimesOut
    /// overrides it with that same default.
    /// </summary>
    public virtual Task<int> ExecuteNonQueryAsync(string command, Dictionary<string, object>? parameters = null, CommandType commandType = CommandType.Text) => throw new NotSupportedException(command);
    public virtual Task<IEnumerable<T1>> ExecuteStoredProcedureAsync<T1, T2>(string command, Func<T1, T2, T1> map, string splitOn, Dictionary<string, object>? parameters = null) => throw new NotSupportedException(command);
}
