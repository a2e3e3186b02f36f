/*
 * Serves lookup lists: evaluation types, relation loads, job descriptions, areas, survey scales
 * and scale options. Each method runs a fixed SQL text through the repository's
 * ExecuteStoredProcedureAsync with CommandType.Text. It passes null when nothing is filtered, or a
 * CompanyId or Id parameter otherwise. Any failure is rewrapped in an Exception that keeps the
 * original as InnerException. The other queries alias their key and display columns to Id and
 * Label so their rows fit BasicCatalog.
 */
using Dapper;
using Evaluaciones.Interfaces;

using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Evaluaciones.Models.Evaluaciones.Evaluacion;
using Evaluaciones.Models.Catalogs;

namespace Evaluaciones.Services
{
  public class CatalogsService : ICatalogsService
  {
    private readonly IBaseRepository _baseRepository;

    public CatalogsService(IBaseRepository baseRepository)
    {
      _baseRepository = baseRepository ?? throw new ArgumentNullException(nameof(baseRepository));
    }
    /// <summary>
    /// The only catalog that selects every column, returning full EvaluationType rows instead of an
    /// Id/Label pair.
    /// </summary>
    public async Task<IEnumerable<EvaluationType>> EvaluationTypes()
    {
      var query = "SELECT * FROM EvaluationTypes";
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<EvaluationType>(query, null, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }

    public async Task<IEnumerable<BasicCatalog>> RelationLoads()
    {
      var query = "SELECT RelationLoadId as Id, Name as Label FROM RelationLoads";
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<BasicCatalog>(query, null, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    /// <summary>
    /// Reads from the ItGov database through a three-part name, so that database must be reachable
    /// on the same connection. Rows are limited to the given company, and Areas below follows the
    /// same pattern.
    /// </summary>
    public async Task<IEnumerable<BasicCatalog>> JobDescriptions(int companyId)
    {
      var query = "SELECT Id, Position as Label FROM ItGov.dbo.JobDescriptions WHERE CompanyId = @CompanyId";

      var parameters = new Dictionary<string, object>
    {
      { "@CompanyId", companyId }
    };
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<BasicCatalog>(query, parameters, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    public async Task<IEnumerable<BasicCatalog>> Areas(int companyId)
    {
      var query = "SELECT Id, Name as Label FROM ItGov.dbo.Areas WHERE CompanyId = @CompanyId";

      var parameters = new Dictionary<string, object>
    {
      { "@CompanyId", companyId }
    };
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<BasicCatalog>(query, parameters, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    public async Task<IEnumerable<BasicCatalog>> SurveyScales()
    {
      var query = "SELECT SurveyScaleId as Id, Name as Label FROM SurveyScales";
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<BasicCatalog>(query, null, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }

    /// <summary>
    /// Returns the options of one scale, where id is a SurveyScaleId as listed by SurveyScales; an
    /// id with no options yields no rows.
    /// </summary>
    public async Task<IEnumerable<BasicCatalog>> SurveyScalesOptions(int id)
    {
      var query = "SELECT SurveyScaleOptionId as Id, Label FROM SurveyScaleOptions WHERE SurveyScaleId = @Id";
      var parameters = new Dictionary<string, object>
    {
      { "@Id", id }
    };
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<BasicCatalog>(query, parameters, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }

  }
}
