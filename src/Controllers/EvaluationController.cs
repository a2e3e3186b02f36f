/*
 * Exposes the evaluation endpoints over HTTP and hands each request to the injected
 * IEvaluationService. Every action requires a Bearer token. Where an action needs the caller's
 * identity, it reads the "Id" and "CompanyId" claims from that token instead of taking them from
 * the request. Each action awaits one service call and rethrows any exception as a new Exception
 * with a generic message, keeping the original as InnerException. Each service result is returned
 * as the response body.
 */
using Evaluaciones.Interfaces;
using Evaluaciones.Models.Evaluaciones.Evaluacion;
using Evaluaciones.Models.Evaluaciones.Evaluacion.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;


namespace Evaluaciones.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its "Controller" suffix, so every route
    /// below starts with "/Evaluation".
    /// </summary>
    [Authorize(AuthenticationSchemes = "Bearer")]
    [Route("/[controller]")]
    [ApiController]
    public class EvaluationController(IEvaluationService evaluationService) : ControllerBase
    {
        private readonly IEvaluationService _evaluationService = evaluationService;

        [HttpPost]
        public async Task<int> CreateEvaluationAsync([FromBody] Evaluation evaluation)
        {
            // A missing "Id" claim gives null here, and that null is passed on to the service.
            var UserId = User.FindFirst("Id")?.Value;
            // This parse runs before the try block, so its exceptions are not wrapped. A missing
            // claim makes int.Parse throw ArgumentNullException, because the null-forgiving
            // operator only silences the compiler. A non-numeric value throws FormatException.
            int CompanyId = int.Parse(User.FindFirst("CompanyId")?.Value!);
            // The audit fields and CompanyId overwrite whatever the client sent in the body.
            // CreatedAt is the server's local time, not UTC.
            evaluation.CreatedAt = DateTime.Now;
            evaluation.CreatedBy = UserId;
            evaluation.CompanyId = CompanyId;
            try
            {
                return await _evaluationService.CreateEvaluationAsync(evaluation, CompanyId, UserId!);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// evaluationId comes from the route. Only UpdatedAt and UpdatedBy are stamped here;
        /// CompanyId is not reset from the token on update.
        /// </summary>
        [HttpPut("{evaluationId}")]
        public async Task<bool> UpdateEvaluationAsync(int evaluationId, [FromBody] Evaluation evaluation)
        {
            var UserId = User.FindFirst("Id")?.Value;
            evaluation.UpdatedAt = DateTime.Now;
            evaluation.UpdatedBy = UserId;
            try
            {
                return await _evaluationService.UpdateEvaluationAsync(evaluationId, evaluation);
            }
            catch (Exception ex)
            {
                throw new Exception("Ocurrió un error al actualizar la evaluación.", ex);
            }
        }

        [HttpGet("GetAll")]
        public async Task<IEnumerable<AdminEvaluationsDTO>> GetAllEvaluations()
        {
            var UserId = User.FindFirst("Id")?.Value;
            int companyId = int.Parse(User.FindFirst("CompanyId")?.Value!);
            // The flag is fixed, so this endpoint always asks the service for the admin listing,
            // whatever claims the caller has.
            bool isAdmin = true;
            try
            {
                return await _evaluationService.GetAllEvaluations(UserId, companyId, isAdmin);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// This is the plain GET on "/Evaluation". It filters only by the caller's user id, with no
        /// company id.
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<EvaluationDTO>> GetEvaluationsAsync()
        {
            var UserId = User.FindFirst("Id")?.Value;
            try
            {
                return await _evaluationService.GetEvaluationsAsync(UserId!);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// The isAdmin query value decides whether the service filters by user. GET
        /// /Evaluation/7?isAdmin=true calls GetById(7, null). Without the query parameter, isAdmin
        /// binds to false and the caller's id is passed.
        /// </summary>
        [HttpGet("{evaluationId}")]
        public async Task<EvaluationDTO> GetById(int evaluationId, [FromQuery] bool isAdmin)
        {
            var UserId = User.FindFirst("Id")?.Value;
            try
            {
                return await _evaluationService.GetById(evaluationId, isAdmin ? null : UserId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// The literal "byId" segment keeps this route apart from "{evaluationId}". It sends no
        /// user id at all.
        /// </summary>
        [HttpGet("byId/{evaluationId}")]
        public async Task<EvaluationDTO> GetEvaluationId(int evaluationId)
        {
            try
            {
                return await _evaluationService.GetEvaluationId(evaluationId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// This returns the 360 detail rows for one evaluation, scoped to the calling user's id
        /// from the token.
        /// </summary>
        [HttpGet("detail/{evaluationId}")]
        public async Task<IEnumerable<UserEvaluation360DTO>> GetEvaluationDetailAsync(int evaluationId)
        {
            var UserId = User.FindFirst("Id")?.Value;

            try
            {
                return await _evaluationService.GetEvaluation360Details(evaluationId, UserId!);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        [HttpGet("{evaluationId}/participants")]
        public async Task<IEnumerable<Participant>> GetEvaluationParticipants(int evaluationId)
        {
            try
            {
                return await _evaluationService.GetParticipants(evaluationId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        [HttpGet("{evaluationId}/relations")]
        public async Task<IEnumerable<Relation>> GetEvaluationRelations(int evaluationId)
        {
            try
            {
                return await _evaluationService.GetEvaluationRelations(evaluationId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// This route calls RemoveParticipant. The longer "participant/relations/..." route below
        /// calls RemoveResults instead. The routes differ in segment count, so they never match the
        /// same URL.
        /// </summary>
        [HttpDelete("participant/{evaluationId}/{participantId}")]
        public async Task<int> RemoveParticipant(int evaluationId, string participantId)
        {
            try
            {
                return await _evaluationService.RemoveParticipant(evaluationId, participantId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        [HttpDelete("participant/relations/{evaluationId}/{participantId}")]
        public async Task<int> RemoveParticipantRelations(int evaluationId, string participantId)
        {
            try
            {
                return await _evaluationService.RemoveResults(evaluationId, participantId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// The ids come from the JSON body, for example [3, 4], rather than from the URL. The
        /// service's int result is returned unchanged.
        /// </summary>
        [HttpDelete("relation")]
        public async Task<int> RemoveRelation([FromBody] IEnumerable<int> ids)
        {
            try
            {
                return await _evaluationService.RemoveRelation(ids);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        [HttpPost("add-participant/{evaluationId}/{participantId}")]
        public async Task<int> AddParticipant(int evaluationId, string participantId)
        {
            try
            {
                return await _evaluationService.AddParticipant(evaluationId, participantId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching evaluations.", ex);
            }
        }

        /// <summary>
        /// The company filter comes only from the token's CompanyId claim. As in the actions above,
        /// that claim is parsed outside the try block.
        /// </summary>
        [HttpGet("users-not-in-evaluation/{evaluationId}")]
        public async Task<IEnumerable<Participant>> GetNotInEvaluation(int evaluationId)
        {
            int companyId = int.Parse(User.FindFirst("CompanyId")?.Value!);
            try
            {
                return await _evaluationService.GetNotInEvaluation(evaluationId, companyId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching participants.", ex);
            }
        }

        /// <summary>
        /// This takes the whole RelationChange from the body, so no ids or claims are read from the
        /// route or token.
        /// </summary>
        [HttpPut("change-relation")]
        public async Task<int> ChangeRelation([FromBody] RelationChange relation)
        {
            try
            {
                return await _evaluationService.ChangeRelationType(relation);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching participants.", ex);
            }
        }

        /// <summary>
        /// The company id from the token is passed alongside the body. The service returns one int
        /// per result as a list.
        /// </summary>
        [HttpPost("add-participants")]
        public async Task<IEnumerable<int>> AddParticipants([FromBody] AddParticipant participants)
        {
            int companyId = int.Parse(User.FindFirst("CompanyId")?.Value!);
            try
            {
                return await _evaluationService.AddParticipants(participants, companyId);
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching participants.", ex);
            }
        }
    }
}
