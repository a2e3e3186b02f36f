/*
 * Maintains survey templates and takes in survey answers, using parameterized SQL text and stored
 * procedures sent through the shared repository. Categories and their questions are created,
 * updated and deleted by id with single statements. A template is read back as categories, each
 * holding its questions. A survey is loaded for one 360 assignment from three ordered result sets.
 * A submission writes one response row per answer and then closes the assignment. Most methods
 * return the integer the repository gives back. Exceptions are rethrown either as new Exceptions
 * carrying only the message, or wrapped with the original as the inner exception.
 */
using Dapper;
using Evaluaciones.Interfaces;
using Evaluaciones.Models.Evaluaciones.Survey;
using Evaluaciones.Models.Evaluaciones.Survey.DTOs;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Evaluaciones.Services
{
    public class SurveyService : ISurveyService
    {
        private readonly IBaseRepository _baseRepository;
        private readonly IConfiguration _configuration;
        public SurveyService(IBaseRepository baseRepository, IConfiguration configuration)
        {
            // Both dependencies are checked once here, so the methods below never test them for
            // null.
            _baseRepository = baseRepository ?? throw new ArgumentNullException(nameof(baseRepository));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Inserts a survey row. CreatedAt comes from the caller's object, while the answer rows in
        /// SubmitSurvey take their timestamp from the database with GETDATE().
        /// </summary>
        public async Task<int> CreateSurvey(Survey s)
        {
            try
            {
                string query = @"INSERT INTO Surveys (Title, Description, SurveyScaleId, Active, CreatedAt, EvaluationId, EstimatedTime) values (@Title, @Description, @SurveyScaleId, @Active, @CreatedAt, @EvaluationId, @EstimatedTime);";
                var parameters = new Dictionary<string, object>
                {
                    { "@Title", s.Title },
                    { "@Description", s.Description },
                    { "@SurveyScaleId", s.SurveyScaleId },
                    { "@Active", s.Active },
                    { "@CreatedAt", s.CreatedAt },
                    { "@EvaluationId", s.EvaluationId },
                    { "@EstimatedTime", s.EstimatedTime }
                };

                var result = await _baseRepository.ExecuteNonQueryAsync(query, parameters, commandType: CommandType.Text);

                return result;
            }
            catch (Exception ex)
            {
                // A new Exception is built from the message text alone, so callers get the message
                // without the original exception attached.
                throw new Exception(ex.Message);
            }
        }

        public async Task<int> CreateCategoryQuestion(CategoryQuestion c)
        {
            try
            {
                // Creates a category under an evaluation. The new CategoryQuestionId is not read
                // back here, unlike CreateQuestion.
                string query = @"INSERT INTO CategoryQuestions (EvaluationId, Name, Description) values (@EvaluationId, @Name, @Description);";
                var parameters = new Dictionary<string, object>
                    {
                        { "@EvaluationId", c.EvaluationId },
                        { "@Name", c.Name },
                        { "@Description", c.Description },
                    };

                var result = await _baseRepository.ExecuteNonQueryAsync(query, parameters, commandType: CommandType.Text);

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public async Task<int> UpdateCategoryQuestion(int id, CategoryQuestion c)
        {
            try
            {
                // Only Name and Description change. The category stays with the evaluation it was
                // created under.
                string query = @"UPDATE CategoryQuestions SET Name = @Name, Description = @Description WHERE CategoryQuestionId = @Id;";
                var parameters = new Dictionary<string, object>
                    {
                        { "@Id", id },
                        { "@Name", c.Name },
                        { "@Description", c.Description },
                    };
                var result = await _baseRepository.ExecuteNonQueryAsync(query, parameters, commandType: CommandType.Text);
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public async Task<int> DeleteCategoryQuestion(int id)
        {
            try
            {
                // Deletes one category by id. Whether this succeeds while questions still
                // reference it depends on the database schema.
                string query = @"DELETE FROM CategoryQuestions WHERE CategoryQuestionId = @Id;";
                var parameters = new Dictionary<string, object>
                    {
                        { "@Id", id },
                    };
                var result = await _baseRepository.ExecuteNonQueryAsync(query, parameters, commandType: CommandType.Text);
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Loads one survey for a 360 assignment id from GetSurvey360, which must return its result
        /// sets in the order read below.
        /// </summary>
        public async Task<SurveyDTO> GetSurveysAsync(int evaluationUserEvaluation360Id)
        {
            var parameters = new Dictionary<string, object>
            {
                { "@EvaluationUserEvaluation360Id", evaluationUserEvaluation360Id }
            };
            string query = "GetSurvey360";

            try
            {
                return await _baseRepository.ExecuteQueryMultipleAsync<SurveyDTO>(
                query,
                parameters,
                async reader =>
                {
                    // The result sets are read in order: survey detail (null if that set is
                    // empty), then every question, then every scale option. The question and
                    // option lists may be empty.
                    var detail = (await reader.ReadAsync<SurveyDetailDTO>()).FirstOrDefault();
                    var questions = (await reader.ReadAsync<SurveyQuestionDTO>()).ToList();
                    var options = (await reader.ReadAsync<SurveyScalaOption>()).ToList();

                    return new SurveyDTO
                    {
                        Details = detail,
                        Questions = questions,
                        Options = options
                    };
                },
                commandType: CommandType.StoredProcedure);

            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluation types.", ex);
            }
        }

        /// <summary>
        /// Records the answers for one 360 assignment and then marks that assignment finished, with
        /// the comment and the current database time.
        /// </summary>
        public async Task<bool> SubmitSurvey(SurveyResponseDTO dto)
        {
            try
            {
                string insertResponse = @"INSERT INTO [dbo].[UserSurveyResponses] ([Value], SurveyQuestionId, CreatedAt, EvaluationUserEvaluations360Id) VALUES (@Value, @SurveyQuestionId, GETDATE(), @EvaluationUserEvaluations360Id)";
                // Each answer is inserted with its own call. An empty Responses list skips
                // straight to the update, and a failed insert stops the loop before the assignment
                // is marked finished.
                foreach (var r in dto.Responses)
                {
                    var parameters = new Dictionary<string, object>
                        {
                            { "@SurveyQuestionId", r.SurveyQuestionId },
                            { "@Value", r.Value },
                            { "@EvaluationUserEvaluations360Id", dto.EvaluationUserEvaluations360Id }
                        };
                    await _baseRepository.ExecuteNonQueryAsync(insertResponse, parameters, commandType: CommandType.Text);
                }

                // The DTO's EvaluationUserEvaluations360Id is sent as the
                // EvaluationUserEvaluation360Id parameter. Its name matches this table's key
                // column, which spells it differently from the response table's column.
                string updateEvaluation = @"UPDATE [dbo].[EvaluationUserEvaluations360] SET Finished = 1, FinishedDate = GETDATE(), Comment = @Comment WHERE EvaluationUserEvaluation360Id = @EvaluationUserEvaluation360Id";

                var updateParameters = new Dictionary<string, object>
                        {
                            { "@EvaluationUserEvaluation360Id", dto.EvaluationUserEvaluations360Id },
                            { "@Comment", dto.Comment }
                        };

                await _baseRepository.ExecuteNonQueryAsync(updateEvaluation, updateParameters, commandType: CommandType.Text);

                // The result is true whenever both steps complete. Every failure leaves through
                // the catch instead.
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while submitting survey responses.", ex);
            }
        }

        /// <summary>
        /// Loads an evaluation's template through GetTemplate with multi-mapping. Each returned row
        /// pairs a category with one question, or with no question if the category has none.
        /// </summary>
        public async Task<IEnumerable<CategoryQuestionDTO>> GetTemplates(int evaluationId)
        {
            // Categories are collected by id, because the same category comes back once for each
            // of its questions.
            var lookup = new Dictionary<int, CategoryQuestionDTO>();

            await _baseRepository.ExecuteStoredProcedureAsync<CategoryQuestionDTO, SurveyQuestionDTO>(
                "GetTemplate",
                (cat, sq) =>
                {
                    // The first row seen for a category becomes its DTO with an empty list. Later
                    // rows for that id reuse it, so rows (1, q10), (1, q11), (2, none) give
                    // category 1 with two questions and category 2 with none.
                    if (!lookup.TryGetValue(cat.CategoryQuestionId, out var dto))
                    {
                        dto = cat;
                        dto.Questions = new List<SurveyQuestionDTO>();
                        lookup.Add(dto.CategoryQuestionId, dto);
                    }
                    // A category with no questions gives a null question object, which is left out
                    // so the list stays empty rather than holding null.
                    if (sq is not null)
                    {
                        dto.Questions.Add(sq);
                    }
                    return dto;
                },
                splitOn: "CategoryQuestionId,SurveyQuestionId",
                new Dictionary<string, object> { { "@EvaluationId", evaluationId } }
            );

            // The lookup is returned instead of the mapper's output, because that output repeats a
            // category once for each of its questions.
            return lookup.Values;
        }


        public async Task<int> CreateQuestion(int categoryId, SurveyQuestion q)
        {
            try
            {
                // The trailing SELECT returns the identity created in this scope, cast to int, so
                // the caller gets the new SurveyQuestionId. The call runs as text despite the
                // method's name.
                string query = @"INSERT INTO SurveyQuestions (CategoryQuestionId, Title, Description) 
                    VALUES(@CategoryQuestionId, @Title, @Description); 
                    SELECT CAST(SCOPE_IDENTITY() as int)";
                var parameters = new Dictionary<string, object>
                    {
                        { "@CategoryQuestionId", categoryId },
                        { "@Title", q.Title },
                        { "@Description", q.Description },
                    };

                var result = await _baseRepository.ExecuteSimpleStoredProcedureAsync<int>(query, parameters, commandType: CommandType.Text);

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public async Task<int> UpdateQuestion(int questionId, [FromBody] SurveyQuestion q)
        {
            try
            {
                // Only Title and Description change. The question stays in its category.
                string query = @"UPDATE SurveyQuestions 
                    SET Title = @Title, Description = @Description
                    WHERE SurveyQuestionId = @SurveyQuestionId";
                var parameters = new Dictionary<string, object>
                    {
                        { "@SurveyQuestionId", questionId },
                        { "@Title", q.Title },
                        { "@Description", q.Description },
                    };

                var result = await _baseRepository.ExecuteNonQueryAsync(query, parameters, commandType: CommandType.Text);

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public async Task<int> DeleteQuestion(int questionId)
        {
            try
            {
                // Deletes one question by id. The integer result comes straight from the
                // repository.
                string query = @"DELETE FROM SurveyQuestions 
                    WHERE SurveyQuestionId = @SurveyQuestionId";
                var parameters = new Dictionary<string, object>
                    {
                        { "@SurveyQuestionId", questionId },
                    };

                var result = await _baseRepository.ExecuteNonQueryAsync(query, parameters, commandType: CommandType.Text);

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


    }


}
