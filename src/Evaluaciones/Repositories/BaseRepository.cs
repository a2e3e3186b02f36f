/*
 * Runs SQL Server commands through Dapper, reading the DefaultConnection string once, at
 * construction. Each method creates its own SqlConnection, copies the optional name-value
 * dictionary into DynamicParameters, runs one command and disposes the connection on return, so
 * calls share no connection or transaction. The methods differ in default command type and in what
 * they return: all rows, the first row, a caller-mapped multi-result set, an affected-row count,
 * or rows built from two types.
 */
using System.Data;
using Dapper;
using Evaluaciones.Interfaces;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace Evaluaciones.Repositories;
public class BaseRepository : IBaseRepository
{
    private readonly string _connectionString;
    public BaseRepository(IConfiguration configuration)
    {
        // A missing connection string fails here with InvalidOperationException, not at the first
        // query.
        _connectionString = configuration.GetConnectionString("DefaultConnection")
            ?? throw new InvalidOperationException("Connection string 'DefaultConnection' not found.");
    }

    public async Task<IEnumerable<T>> ExecuteQueryAsync<T>(
        string command,
        Dictionary<string, object>? parameters = null,
        CommandType commandType = CommandType.Text)
    {
        // Dapper opens the closed connection itself. The buffered rows are already read before the
        // using disposes it.
        using var connection = new SqlConnection(_connectionString);
        var dynamicParameters = new DynamicParameters();

        if (parameters is not null)
        {
            foreach (var param in parameters)
            {
                // Keys are passed as given, so they must match the SQL placeholders or procedure
                // parameter names.
                dynamicParameters.Add(param.Key, param.Value);
            }
        }

        return await connection.QueryAsync<T>(command, dynamicParameters, commandType: commandType);
    }

    /// <summary>
    /// Identical to ExecuteQueryAsync except that the default command type is StoredProcedure.
    /// </summary>
    public async Task<IEnumerable<T>> ExecuteStoredProcedureAsync<T>(
        string command,
        Dictionary<string, object>? parameters = null,
        CommandType commandType = CommandType.StoredProcedure)
    {
        using var connection = new SqlConnection(_connectionString);
        var dynamicParameters = new DynamicParameters();

        if (parameters is not null)
        {
            foreach (var param in parameters)
            {
                dynamicParameters.Add(param.Key, param.Value);
            }
        }

        return await connection.QueryAsync<T>(command, dynamicParameters, commandType: commandType);
    }

    public async Task<T> ExecuteSimpleStoredProcedureAsync<T>(
    string command,
    Dictionary<string, object>? parameters = null,
    CommandType commandType = CommandType.StoredProcedure
    )
    {
        using var connection = new SqlConnection(_connectionString);
        var dynamicParameters = new DynamicParameters();

        if (parameters is not null)
        {
            foreach (var param in parameters)
            {
                dynamicParameters.Add(param.Key, param.Value);
            }
        }

        // QueryFirstAsync throws when the command returns no rows, and it ignores any rows after
        // the first.
        var result = await connection.QueryFirstAsync<T>(
            command,
            dynamicParameters,
            commandType: commandType
        );

        return result;
    }

    /// <summary>
    /// mapFunction must read every result set it needs, in the order the command produces them,
    /// because the reader and connection are disposed as soon as this method returns.
    /// </summary>
    public async Task<TResult> ExecuteQueryMultipleAsync<TResult>(
    string command,
    Dictionary<string, object>? parameters,
    Func<SqlMapper.GridReader, Task<TResult>> mapFunction,
    CommandType commandType = CommandType.StoredProcedure)
    {
        using var connection = new SqlConnection(_connectionString);

        var dynamicParameters = new DynamicParameters();
        if (parameters is not null)
        {
            foreach (var param in parameters)
            {
                dynamicParameters.Add(param.Key, param.Value);
            }
        }

        // Opened explicitly so the connection stays open while mapFunction reads each grid in
        // turn.
        await connection.OpenAsync();

        using var multi = await connection.QueryMultipleAsync(command, dynamicParameters, commandType: commandType);
        var result = await mapFunction(multi);

        return result;
    }



    public async Task<int> ExecuteNonQueryAsync(
        string command,
        Dictionary<string, object>? parameters = null,
        CommandType commandType = CommandType.Text)
    {
        using var connection = new SqlConnection(_connectionString);
        var dynamicParameters = new DynamicParameters();

        if (parameters is not null)
        {
            foreach (var param in parameters)
            {
                dynamicParameters.Add(param.Key, param.Value);
            }
        }

        return await connection.ExecuteAsync(command, dynamicParameters, commandType: commandType);
    }

    /// <summary>
    /// Each row is split at the column named by splitOn: earlier columns map to T1, later ones to
    /// T2, and map merges them into the T1 returned. Rows are buffered, so all are read before
    /// disposal.
    /// </summary>
    public async Task<IEnumerable<T1>> ExecuteStoredProcedureAsync<T1, T2>(
            string command,
            Func<T1, T2, T1> map,
            string splitOn,
            Dictionary<string, object>? parameters = null)
    {
        using var connection = new SqlConnection(_connectionString);
        var dynamicParameters = BuildParameters(parameters);

        var result = await connection.QueryAsync<T1, T2, T1>(
            command,
            map,
            param: dynamicParameters,
            commandType: CommandType.StoredProcedure,
            splitOn: splitOn,
            buffered: true);

        return result;
    }

    /// <summary>
    /// A null dictionary yields an empty parameter set, so the command runs with no parameters.
    /// </summary>
    private DynamicParameters BuildParameters(Dictionary<string, object>? parameters)
    {
        var dynamicParameters = new DynamicParameters();

        if (parameters is not null)
        {
            foreach (var param in parameters)
            {
                dynamicParameters.Add(param.Key, param.Value);
            }
        }

        return dynamicParameters;
    }

}
