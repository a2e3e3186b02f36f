/*
 * Reads and changes evaluations and the 360 evaluator/evaluated relation rows by sending named
 * parameters to IBaseRepository, either as stored procedure names or as inline SQL text. Each
 * method builds a dictionary whose keys match the "@" placeholders in the command. It then picks
 * the repository call for the result shape it needs: a list, a single DTO, or an int from a
 * non-query. Any failure is rewrapped in a plain Exception that keeps the original as
 * InnerException. The participant and relation methods all work on rows of
 * EvaluationUserEvaluations360, and RemoveResults chains two of these calls.
 */
using Dapper;
using Evaluaciones.Interfaces;
using Evaluaciones.Models.Evaluaciones.Evaluacion;
using Evaluaciones.Models.Evaluaciones.Evaluacion.DTOs;
using System.Data;

namespace Evaluaciones.Services
{
  public class EvaluationService : IEvaluationService
  {
    /// <summary>
    /// Sole dependency; the constructor rejects null, so no method needs to check it again.
    /// </summary>
    private readonly IBaseRepository _baseRepository;

    public EvaluationService(IBaseRepository baseRepository)
    {
      _baseRepository = baseRepository ?? throw new ArgumentNullException(nameof(baseRepository));
    }
    /// <summary>
    /// Sends the user id, company and admin flag to the GetAllEvaluations procedure and returns its
    /// rows as AdminEvaluationsDTO items.
    /// </summary>
    public async Task<IEnumerable<AdminEvaluationsDTO>> GetAllEvaluations(string userId, int companyId, bool isAdmin)
    {
      var parameters = new Dictionary<string, object>
    {
        { "@UserId", userId },
        { "@CompanyId", companyId },
        { "@IsAdmin", isAdmin }

    };
      var query = "GetAllEvaluations";

      try
      {
        return await _baseRepository.ExecuteQueryAsync<AdminEvaluationsDTO>(query, parameters , CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    /// <summary>
    /// Passes the user id along with the evaluation id to GetMyEvaluationById. GetEvaluationId
    /// below sends only the evaluation id, to GetEvaluationById. Both use the single-result
    /// repository call.
    /// </summary>
    public async Task<EvaluationDTO> GetById(int evaluationId, string userId)
    {
      var parameters = new Dictionary<string, object>
    {
        { "@UserId", userId },
        { "@EvaluationId", evaluationId }

    };
      var query = "GetMyEvaluationById";
      try
      {
        return await _baseRepository.ExecuteSimpleStoredProcedureAsync<EvaluationDTO>(query, parameters, CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
  
    public async Task<EvaluationDTO> GetEvaluationId(int evaluationId)
    {
      var parameters = new Dictionary<string, object>
    {
        { "@EvaluationId", evaluationId }

    };
      var query = "GetEvaluationById";
      try
      {
        return await _baseRepository.ExecuteSimpleStoredProcedureAsync<EvaluationDTO>(query, parameters, CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    /// <summary>
    /// Returns GetUsersToEvaluate rows for this evaluation and user, mapped to
    /// UserEvaluation360DTO.
    /// </summary>
    public async Task<IEnumerable<UserEvaluation360DTO>> GetEvaluation360Details(int evaluationId, string userId)
    {
      var parameters = new Dictionary<string, object>
      {
        { "@EvaluationId", evaluationId },
        { "@UserId", userId }
      };
      string query = "GetUsersToEvaluate";
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<UserEvaluation360DTO>(query, parameters, CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }

    /// <summary>
    /// GetParticipants and GetEvaluationRelations take only the evaluation id and map their
    /// procedure rows to Participant and Relation respectively.
    /// </summary>
    public async Task<IEnumerable<Participant>> GetParticipants(int evaluationId)
    {
      var parameters = new Dictionary<string, object>
      {
        { "@EvaluationId", evaluationId }
      };
      string query = "GetEvaluationParticipants";

      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<Participant>(query, parameters, CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    public async Task<IEnumerable<Relation>> GetEvaluationRelations(int evaluationId)
    {
      var parameters = new Dictionary<string, object>
      {
        { "@EvaluationId", evaluationId }
      };
      string query = "GetEvaluationRelations";
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<Relation>(query, parameters, CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }

    public async Task<int> AddParticipant(int evaluationId, string userId)
    {
      var parameters = new Dictionary<string, object>
      {
        { "@UserId", userId },
        { "@EvaluationId", evaluationId }
      };
      // Inserts one row where the same user is both evaluated and evaluator, with category 1,
      // Finished 0 and no finish date or comment. SurveyId is the highest SurveyId among the
      // evaluation's surveys; when the evaluation has no survey, MAX yields NULL.
      string query = "INSERT INTO EvaluationUserEvaluations360 (EvaluationId, EvaluatedUserId, EvaluatorUserId,EvaluationCategoryId, Finished, FinishedDate, SurveyId, Comment) VALUES (@EvaluationId, @UserId, @UserId, 1, 0, NULL, (SELECT MAX(SurveyId) FROM Surveys WHERE EvaluationId = @EvaluationId), NULL);";

      try
      {
        return await _baseRepository.ExecuteNonQueryAsync(query, parameters, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }

    public async Task<int> RemoveParticipant(int evaluationId, string userId)
    {
      var parameters = new Dictionary<string, object>
      {
        { "@UserId", userId },
        { "@EvaluationId", evaluationId }
      };
      // Deletes every row of the evaluation in which the user appears on either side, evaluated or
      // evaluator, so the self row and all peer rows go together.
      string query = "DELETE FROM EvaluationUserEvaluations360 WHERE EvaluationId = @EvaluationId AND (EvaluatedUserId = @UserId OR EvaluatorUserId = @UserId)";

      try
      {
        return await _baseRepository.ExecuteNonQueryAsync(query, parameters, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("No se puede eliminar el participante por que existen relaciones del usuario", ex);
      }
    }

    public async Task<int> RemoveRelation(IEnumerable<int> ids)
    {
      var parameters = new Dictionary<string, object>();
      var paramNames = new List<string>();
      int i = 0;
      foreach (var id in ids)
      {
        var paramName = $"@Id{i}";
        paramNames.Add(paramName);
        parameters[paramName] = id;
        i++;
      }

      var query = "DELETE FROM EvaluationUserEvaluations360 WHERE EvaluationUserEvaluation360Id IN (" + string.Join(",", paramNames) + ")";
    
      try
      {
        return await _baseRepository.ExecuteNonQueryAsync(query, parameters, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while removing relations.", ex);
      }
    }
        /// <summary>
        /// Deletes results through DeleteResults first and only then removes the user's relation
        /// rows. The returned count comes from the first call only. If RemoveParticipant fails, its
        /// already wrapped exception is wrapped a second time here.
        /// </summary>
        public async Task<int> RemoveResults(int evaluationId, string userId)
    {
      var parameters = new Dictionary<string, object>
      {
        { "@UserId", userId },
        { "@EvaluationId", evaluationId }
      };
      string query = "DeleteResults";
      try
      {
        var result = await _baseRepository.ExecuteNonQueryAsync(query, parameters, CommandType.StoredProcedure);
        await RemoveParticipant(evaluationId, userId);
        return result;
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }

    /// <summary>
    /// Asks GetNotInEvaluation for Participant rows matching this evaluation and company.
    /// </summary>
    public async Task<IEnumerable<Participant>> GetNotInEvaluation(int evaluationId, int companyId){
      var parameters = new Dictionary<string, object>
      {
        { "@EvaluationId", evaluationId },
        { "@CompanyId", companyId }
      };
      var query = "GetNotInEvaluation";
      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<Participant>(query, parameters, CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    /// <summary>
    /// Changes only the category of the one relation row identified by
    /// EvaluationUserEvaluation360Id; all other columns stay as they are.
    /// </summary>
    public async Task<int> ChangeRelationType(RelationChange relation){
      var parameters = new Dictionary<string, object>
      {
        { "@EvaluationUserEvaluation360Id", relation.EvaluationUserEvaluation360Id },
        { "@EvaluationCategoryId", relation.EvaluationCategoryId }
      };
      var query = "UPDATE [EvaluationUserEvaluations360] SET [EvaluationCategoryId] = @EvaluationCategoryId WHERE EvaluationUserEvaluation360Id = @EvaluationUserEvaluation360Id";
      try
      {
        return await _baseRepository.ExecuteNonQueryAsync(query, parameters, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }

    }

    
    /// <summary>
    /// All user ids travel as one comma-separated string; for example, "u1" and "u2" become
    /// "u1,u2". InsertParticipant's returned rows are read back as a sequence of ints.
    /// </summary>
    public async Task<IEnumerable<int>> AddParticipants(AddParticipant participants, int companyId)
    {
      var parameters = new Dictionary<string, object>
      {
        { "@EvaluationId", participants.EvaluationId },
        { "@CompanyId", companyId },
        { "@UsersToInsert", string.Join(",", participants.UserIds) } // Crear la CSV aquí
      };

      var query = "InsertParticipant";
      try
      {
      return await _baseRepository.ExecuteStoredProcedureAsync<int>(query, parameters, CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    public async Task<int> CreateEvaluationAsync(Evaluation evaluation, int companyId, string userId)
    {
      var parameters = new Dictionary<string, object>
    {
      { "@Name", evaluation.Name },
      { "@Description", evaluation.Description },
      { "@EvaluationTypeId", evaluation.EvaluationTypeId },
      { "@RelationLoadId", evaluation.RelationLoadId },
      { "@DueDate", evaluation.DueDate },
      { "@CompanyId", companyId },
      { "@Duration", evaluation.Duration },
      { "@CreatedBy", userId }
    };

      // A new evaluation gets EvaluationStatusId 2, and CreatedAt comes from the database server's
      // GETDATE() rather than the application clock. The method returns whatever
      // ExecuteNonQueryAsync reports.
      string query = "INSERT INTO Evaluations (Name, Description, EvaluationTypeId, RelationLoadId, DueDate, EvaluationStatusId, CompanyId, CreatedAt, Duration, CreatedBy) VALUES (@Name, @Description, @EvaluationTypeId, @RelationLoadId, @DueDate, 2, @CompanyId, GETDATE(), @Duration, @CreatedBy);";

      try
      {
        return await _baseRepository.ExecuteNonQueryAsync(query, parameters, CommandType.Text);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }

    /// <summary>
    /// Overwrites the editable fields and stamps UpdatedAt with GETDATE(). UpdatedBy is taken from
    /// the evaluation object, not from the caller. A repository result above zero is returned as
    /// true; zero or less is returned as false.
    /// </summary>
    public async Task<bool> UpdateEvaluationAsync(int evaluationId, Evaluation evaluation)
    {
      var parameters = new Dictionary<string, object>
    {
      { "@Name", evaluation.Name },
      { "@Description", evaluation.Description },
      { "@EvaluationTypeId", evaluation.EvaluationTypeId },
      { "@RelationLoadId", evaluation.RelationLoadId },
      { "@DueDate", evaluation.DueDate },
      { "@Duration", evaluation.Duration },
      { "@UpdatedBy", evaluation.UpdatedBy },
      { "@EvaluationId", evaluationId }
    };

      string query = "UPDATE Evaluations SET Name = @Name, Description = @Description, EvaluationTypeId = @EvaluationTypeId, RelationLoadId = @RelationLoadId, DueDate = @DueDate, Duration = @Duration, UpdatedAt = GETDATE(), UpdatedBy = @UpdatedBy WHERE EvaluationId = @EvaluationId;";

      try
      {
        var result = await _baseRepository.ExecuteNonQueryAsync(query, parameters, CommandType.Text);
        return result > 0;
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }
    }
    /// <summary>
    /// Returns GetMyEvaluations rows for the given user id as EvaluationDTO items.
    /// </summary>
    public async Task<IEnumerable<EvaluationDTO>> GetEvaluationsAsync(string UserId)
    {
      var parameters = new Dictionary<string, object>
      {
        { "@UserId", UserId }
      };
      string query = "GetMyEvaluations";

      try
      {
        return await _baseRepository.ExecuteStoredProcedureAsync<EvaluationDTO>(query, parameters, CommandType.StoredProcedure);
      }
      catch (Exception ex)
      {
        throw new Exception("An error occurred while fetching evaluation types.", ex);
      }


    }
  }
}
