/*
 * Declares the evaluation operations that EvaluationController delegates to. These include
 * creation and update, listings for users and admins, participant and relation management, and 360
 * details. Ids and claims are passed in explicitly.
 */
using Evaluaciones.Models.Evaluaciones.Evaluacion;
using Evaluaciones.Models.Evaluaciones.Evaluacion.DTOs;

namespace Evaluaciones.Interfaces
{
    public interface IEvaluationService
    {
        Task<int> CreateEvaluationAsync(Evaluation evaluation, int companyId, string userId);
        Task<bool> UpdateEvaluationAsync(int evaluationId, Evaluation evaluation);
        Task<IEnumerable<EvaluationDTO>> GetEvaluationsAsync(string UserId);
        Task<IEnumerable<AdminEvaluationsDTO>> GetAllEvaluations(string userId, int companyId, bool isAdmin);
        /// <summary>
        /// EvaluationController passes a null userId here when the caller sets isAdmin.
        /// </summary>
        Task<EvaluationDTO> GetById(int evaluationId, string userId);
        Task<EvaluationDTO> GetEvaluationId(int evaluationId);
        Task<IEnumerable<UserEvaluation360DTO>> GetEvaluation360Details(int evaluationId, string userId);
        Task<IEnumerable<Participant>> GetParticipants(int evaluationId);
        Task<IEnumerable<Relation>> GetEvaluationRelations(int evaluationId);
        Task<int> AddParticipant(int evaluationId, string userId);
        Task<int> RemoveParticipant(int evaluationId, string userId);
        Task<int> RemoveRelation(IEnumerable<int> ids);
        /// <summary>
        /// The controller exposes this under the "participant/relations" delete route.
        /// </summary>
        Task<int> RemoveResults(int evaluationId, string userId);
        Task<IEnumerable<Participant>> GetNotInEvaluation(int evaluationId, int companyId);
        Task<int> ChangeRelationType(RelationChange relation);
        Task<IEnumerable<int>> AddParticipants(AddParticipant participants, int companyId);
    }
}
