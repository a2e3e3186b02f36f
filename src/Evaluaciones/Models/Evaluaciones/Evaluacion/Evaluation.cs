/*
 * Defines the evaluation record and the lookups it references: its type, status, relation load and
 * the categories that label evaluator-evaluated pairs. Evaluation points at EvaluationType,
 * EvaluationStatus and RelationLoad by id. EvaluationUserEvaluation360 joins one evaluation with
 * an evaluated user, an evaluator and a category.
 */
namespace Evaluaciones.Models.Evaluaciones.Evaluacion
{
    public class Evaluation
    {
        public int EvaluationId { get; set; }
        public string Name { get; set; } = default!;
        public string? Description { get; set; }
        public int EvaluationTypeId { get; set; }
        public int RelationLoadId { get; set; }
        /// <summary>
        /// DueDate is nullable here but non-nullable in EvaluationDTO, so copying it across needs
        /// explicit handling of null.
        /// </summary>
        public DateTime? DueDate { get; set; } 
        public int EvaluationStatusId { get; set; }
        /// <summary>
        /// CompanyId is nullable here, while the controller reads a company id from a claim as a
        /// plain int.
        /// </summary>
        public int? CompanyId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Duration { get; set; } = default!;
        public string? CreatedBy { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string? UpdatedBy { get; set; }

    }

    public class EvaluationCategory
    {
        public int EvaluationCategoryId {  get; set; }
        public string? Name { get; set; }
    }

    public class EvaluationStatus
    {
        public int EvaluationStatusId { get; set; }
        public string Name { get; set; } = default!;
    }

    public class EvaluationType
    {
        /// <summary>
        /// This key is named Id rather than EvaluationTypeId, unlike the other lookup classes in
        /// this namespace.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; } = default!;
        public string? Description { get; set; }
        public string Icon { get; set; } = default!;
        public string Color { get; set; } = default!;
        public bool Active { get; set; }
    }

    public class EvaluationUserEvaluation360
    {
        public int EvaluationUserEvaluation360Id { get; set; }
        public int EvaluationId { get; set; }
        /// <summary>
        /// Both user ids are strings, matching AddParticipant.UserIds.
        /// </summary>
        public string EvaluatedUserId { get; set; } = default!;
        public string EvaluatorUserId { get; set; } = default!;
        public int EvaluationCategoryId { get; set; }
        public bool Finished { get; set; }
    }

    public class RelationLoad
    {
        public int RelationLoadId { get; set; }
        public string? Name {  get; set; }
    }
}
