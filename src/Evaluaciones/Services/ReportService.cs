/*
 * Reads evaluation report data through stored procedures and shapes it for display: a competency
 * chart, a report header, per-category summary cards and comments. Each method sends the
 * evaluation id and user id as named parameters to the shared repository, which runs the
 * procedure. Chart and comment rows come back as they are. The header is built from several result
 * sets read in a fixed order. The summary groups flat per-question rows into one card per
 * evaluator category. Any failure is rethrown as a generic Exception with the original as its
 * inner exception.
 */
using Dapper;
using Evaluaciones.Interfaces;
using Evaluaciones.Models.Evaluaciones.Report;
using Evaluaciones.Models.Evaluaciones.Report.Chart;
using Evaluaciones.Models.Evaluaciones.Report.Comments;
using Evaluaciones.Models.Evaluaciones.Report.Summary;
using Evaluaciones.Repositories;
using System.Data;

namespace Evaluaciones.Services
{
    public class ReportService : IReportService
    {
        private readonly IBaseRepository _baseRepository;
        public ReportService(IBaseRepository baseRepository)
        {
            // Fails at construction if no repository is supplied, so the methods below can use it
            // without checking for null.
            _baseRepository = baseRepository ?? throw new ArgumentNullException(nameof(baseRepository));
        }

        /// <summary>
        /// Returns the rows of GetEvaluationsAvgByEvaluationCategoryId unchanged, mapped to
        /// ChartResult, for one evaluation, user and evaluator category.
        /// </summary>
        public async Task<IEnumerable<ChartResult>> GetCompetencyChart(int evaluationId, string userId, int evaluationCategoryId)
        {
            var parameters = new Dictionary<string, object>
            {
                { "@EvaluationId", evaluationId },
                { "@UserId", userId },
                { "@EvaluationCategoryId", evaluationCategoryId  }
            };

            string query = "GetEvaluationsAvgByEvaluationCategoryId";

            try
            {
                return await _baseRepository.ExecuteStoredProcedureAsync<ChartResult>(query, parameters, commandType: CommandType.StoredProcedure);

            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluation types.", ex);
            }
        }

        /// <summary>
        /// Builds the report header from one call to GetSurveyResultHeader, which must return its
        /// result sets in the order read below.
        /// </summary>
        public async Task<ReportHeader> GetReportHeader(int evaluationId, string userId)
        {
            var parameters = new Dictionary<string, object>
            {
                { "@EvaluationId", evaluationId },
                { "@UserId", userId }
            };

            string query = "GetSurveyResultHeader";

            try
            {
                return await _baseRepository.ExecuteQueryMultipleAsync<ReportHeader>(
                query,
                parameters,
                async reader =>
                {
                    // The result sets are read in order: user, then the average as a float, then
                    // completion. If a set is empty, User or Completition ends up null and Average
                    // 0, even with the null-forgiving operator.
                    var user = (await reader.ReadAsync<User>()).FirstOrDefault()!;
                    var avg = (await reader.ReadAsync<float>()).FirstOrDefault();
                    var completition = (await reader.ReadAsync<Completition>()).FirstOrDefault()!;

                    return new ReportHeader
                    {
                        User = user,
                        Average = avg,
                        Completition = completition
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
        /// Turns the flat rows of GetEvaluationAvg into one card per evaluator category, ordered by
        /// category id, with that category's questions nested inside.
        /// </summary>
        public async Task<IEnumerable<CardDetail>> GetEvaluationSummary(int evaluationId, string userId)
        {
            var parameters = new Dictionary<string, object>
            {
                { "@EvaluationId", evaluationId },
                { "@UserId", userId }
            };

            // Nombres legibles por categoría
            var categoryNames = new Dictionary<int, string>
            {
                { 1, "Autoevaluación" },
                { 2, "Pares" },
                { 4, "Jefe Directo" },
                { 3, "Colaborador a cargo" },
                { 5, "Cliente Interno" }
            };

            try
            {
                var data = await _baseRepository.ExecuteStoredProcedureAsync<EvaluationSummary>(
                    "GetEvaluationAvg",
                    parameters,
                    commandType: CommandType.StoredProcedure);

                // Agrupar por categoría y ordenarlo por EvaluationCategoryId
                var groupedData = data
                    .GroupBy(r => new { r.EvaluationCategoryId, r.EvaluationCategory })
                    .OrderBy(g => g.Key.EvaluationCategoryId);

                var result = new List<CardDetail>();

                foreach (var group in groupedData)
                {
                    if (!group.Any()) continue;

                    // Nombre de categoría
                    string categoryName = categoryNames.TryGetValue(group.Key.EvaluationCategoryId, out var name)
                        ? name
                        : string.IsNullOrWhiteSpace(group.Key.EvaluationCategory)
                            ? $"Categoría {group.Key.EvaluationCategoryId}"
                            : group.Key.EvaluationCategory;

                    // Evaluator count, completed count and percentage are taken from the first row
                    // of the group only. The same fields on the group's other rows are not read
                    // for the card.
                    var completed = group.First();

                    var card = new CardDetail
                    {
                        Title = categoryName,
                        Count = completed.Evaluadores,
                        CompletedCount = completed.Completados,
                        PercentageCompleted = completed.PorcentajeCompletado,
                        Average = Math.Round(group.Average(a => (double)a.Value),2),
                        Questions = group.Select(item => new EvaluationSummary
                        {
                            Title = item.Title,
                            Value = item.Value,
                            EvaluationCategoryId = item.EvaluationCategoryId,
                            EvaluationCategory = item.EvaluationCategory,
                            Evaluadores = item.Evaluadores,
                            Completados = item.Completados,
                            PorcentajeCompletado = item.PorcentajeCompletado
                        }).ToList()
                    };


                    result.Add(card);
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluation summary.", ex);
            }
        }

        /// <summary>
        /// Returns the rows of GetComments for the evaluation and user, mapped to CommentDTO.
        /// </summary>
        public async Task<IEnumerable<CommentDTO>> GetComments(int evaluationId, string userId)
        {
            var parameters = new Dictionary<string, object>
            {
                { "@EvaluationId", evaluationId },
                { "@UserId", userId }
            };

            string query = "GetComments";

            try
            {
                return await _baseRepository.ExecuteStoredProcedureAsync<CommentDTO>(query, parameters, commandType: CommandType.StoredProcedure);

            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluation types.", ex);
            }
        }
    }
}
