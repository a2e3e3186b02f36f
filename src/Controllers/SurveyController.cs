/*
 * Manages survey content through ISurveyService: creating surveys, CRUD for question categories
 * and for the questions inside them, listing templates per evaluation, fetching a survey, and
 * submitting answers. All routes sit under "/Survey" and require a Bearer token. Ids come from
 * route segments and payloads from JSON bodies. Each action awaits one service call and rethrows
 * failures as a new Exception that keeps the original as InnerException.
 */
using Evaluaciones.Interfaces;
using Evaluaciones.Models.Evaluaciones.Survey;
using Evaluaciones.Models.Evaluaciones.Survey.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Evaluaciones.Controllers
{
    [Authorize(AuthenticationSchemes = "Bearer")]
    [Route("/[controller]")]
    [ApiController]
    public class SurveyController(ISurveyService surveyService) : ControllerBase
    {
        private readonly ISurveyService _surveyService = surveyService;
        /// <summary>
        /// A plain POST on "/Survey" creates a survey. The service's int result is returned
        /// unchanged.
        /// </summary>
        [HttpPost]
        public async Task<int> Post([FromBody] Survey s)
        {
            try
            {
                return await _surveyService.CreateSurvey(s);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching surveys.", ex);
            }
        }

        /// <summary>
        /// Categories use "category" routes with POST to create, PUT to update and DELETE to
        /// remove. Update and delete take the category id from the route.
        /// </summary>
        [HttpPost("category")]
        public async Task<int> CreateCategory([FromBody] CategoryQuestion c)
        {
            try
            {
                return await _surveyService.CreateCategoryQuestion(c);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching surveys.", ex);
            }
        }

        [HttpPut("category/{id}")]
        public async Task<int> UpdateCategory(int id, [FromBody] CategoryQuestion c)
        {
            try
            {
                return await _surveyService.UpdateCategoryQuestion(id, c);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching surveys.", ex);
            }
        }

        [HttpDelete("category/{id}")]
        public async Task<int> DeleteCategory(int id)
        {
            try
            {
                return await _surveyService.DeleteCategoryQuestion(id);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching surveys.", ex);
            }
        }

        /// <summary>
        /// The literal "templates" segment plus an id has two segments, so it never competes with
        /// the single-segment "{id}" route.
        /// </summary>
        [HttpGet("templates/{evaluationId}")]
        public async Task<IEnumerable<CategoryQuestionDTO>> GetTemplates(int evaluationId)
        {
            try
            {
                return await _surveyService.GetTemplates(evaluationId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching surveys.", ex);
            }
        }

        /// <summary>
        /// The id is bound as int. Under [ApiController], a non-numeric segment such as
        /// "/Survey/abc" fails model binding and gets an automatic 400 before this method runs.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<SurveyDTO> GetSurveysAsync(int id)
        {
            try
            {
                return await _surveyService.GetSurveysAsync(id);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching surveys.", ex);
            }
        }

        /// <summary>
        /// The answers arrive as one SurveyResponseDTO in the body. The bool result from the
        /// service is returned unchanged.
        /// </summary>
        [HttpPost("submit")]
        public async Task<bool> SubmitSurvey([FromBody] SurveyResponseDTO dto)
        {
            try
            {
                return await _surveyService.SubmitSurvey(dto);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching surveys.", ex);
            }
        }

        /// <summary>
        /// The category is taken from the route, not from the question body. For example, POST
        /// /Survey/category/4/question calls CreateQuestion(4, q).
        /// </summary>
        [HttpPost("category/{categoryId}/question")]
        public async Task<int> CreateQuestion(int categoryId, [FromBody] SurveyQuestion q)
        {
            try
            {
                return await _surveyService.CreateQuestion(categoryId, q);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocurrio un error al crear la pregunta", ex);
            }
        }

        /// <summary>
        /// Update and delete address a question directly by its id, without the category in the
        /// route.
        /// </summary>
        [HttpPut("question/{questionId}")]
        public async Task<int> UpdateQuestion(int questionId, [FromBody] SurveyQuestion q)
        {
            try
            {
                return await _surveyService.UpdateQuestion(questionId, q);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocurrió un error al actualizar la pregunta.", ex);
            }
        }

        [HttpDelete("question/{questionId}")]
        public async Task<int> DeleteQuestion(int questionId)
        {
            try
            {
                return await _surveyService.DeleteQuestion(questionId);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocurrió un error al eliminar la pregunta.", ex);
            }
        }
    }
}
