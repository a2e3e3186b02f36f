/*
 * Serves the parts of an evaluation report for one evaluated user: the header, a competency chart
 * per category, the summary cards and the comments. Each part has its own GET route. The user
 * comes from the route, so the Bearer token only authenticates the caller and is not used to
 * choose whose report is returned. Each action awaits one IReportService call and wraps failures
 * in a generic Exception that keeps the original as InnerException.
 */
using Evaluaciones.Interfaces;
using Evaluaciones.Models.Evaluaciones.Evaluacion;
using Evaluaciones.Models.Evaluaciones.Report;
using Evaluaciones.Models.Evaluaciones.Report.Chart;
using Evaluaciones.Models.Evaluaciones.Report.Comments;
using Evaluaciones.Models.Evaluaciones.Report.Summary;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evaluaciones.Controllers
{
    /// <summary>
    /// The class has no "Controller" suffix, so [controller] yields the full name and routes start
    /// with "/EvaluationReport". It is still discovered as a controller because it derives from
    /// ControllerBase.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Bearer")]
    [Route("/[controller]")]
    [ApiController]
    public class EvaluationReport(IReportService reportService) : ControllerBase
    {
        private readonly IReportService _reportService = reportService;

        [HttpGet("header/{evaluationId}/{userId}")]
        public async Task<ReportHeader> GetReportHeader(int evaluationId, string userId)
        {
            try
            {
                return await _reportService.GetReportHeader(evaluationId, userId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// For example, GET /EvaluationReport/chart/5/u1/2 calls GetCompetencyChart(5, "u1", 2).
        /// </summary>
        [HttpGet("chart/{evaluationId}/{userId}/{evaluationCategoryId}")]
        public async Task<IEnumerable<ChartResult>> GetCompetencyChart(int evaluationId, string userId, int evaluationCategoryId)
        {
            try
            {
                return await _reportService.GetCompetencyChart(evaluationId, userId, evaluationCategoryId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// The service may return null here, and that null is passed straight through as the
        /// response.
        /// </summary>
        [HttpGet("summary/{evaluationId}/{userId}")]
        public async Task<IEnumerable<CardDetail>?> GetEvaluationResults(int evaluationId, string userId)
        {
            try
            {
                return await _reportService.GetEvaluationSummary(evaluationId, userId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        [HttpGet("comments/{evaluationId}/{userId}")]
        public async Task<IEnumerable<CommentDTO>> GetEvaluationComments(int evaluationId, string userId)
        {
            try
            {
                return await _reportService.GetComments(evaluationId, userId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }
    }
}
