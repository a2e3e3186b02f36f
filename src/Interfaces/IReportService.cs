/*
 * Declares the report queries for one evaluation and one user: the header, the category chart, the
 * summary cards and the comments.
 */
using Evaluaciones.Models.Evaluaciones.Report.Chart;
using Evaluaciones.Models.Evaluaciones.Report;
using Evaluaciones.Models.Evaluaciones.Report.Comments;
using Evaluaciones.Models.Evaluaciones.Report.Summary;

namespace Evaluaciones.Interfaces
{
    public interface IReportService
    {
        Task<IEnumerable<ChartResult>> GetCompetencyChart(int evaluationId, string userId, int evaluationCategoryId);
        Task<ReportHeader> GetReportHeader(int evaluationId, string userId);
        /// <summary>
        /// The summary may be null, unlike the other results.
        /// </summary>
        Task<IEnumerable<CardDetail>?> GetEvaluationSummary(int evaluationId, string userId);
        Task<IEnumerable<CommentDTO>> GetComments(int evaluationId, string userId);
    }
}
