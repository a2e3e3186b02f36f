/*
 * Holds request and response shapes for evaluations, their participants and their
 * evaluator-to-evaluated relations. None of them has behavior. The relation types refer to one
 * relation row by EvaluationUserEvaluation360Id. AdminEvaluationsDTO inherits every Evaluation
 * column and adds figures and names that Evaluation lacks.
 */
namespace Evaluaciones.Models.Evaluaciones.Evaluacion.DTOs;
public class AddParticipant
{
    public int EvaluationId { get; set; }
    /// <summary>
    /// This property is non-nullable by annotation only. default! leaves it null until a request
    /// body or mapper sets it.
    /// </summary>
    public IEnumerable<string> UserIds { get; set; } = default!;
}
public class AdminEvaluationsDTO : Evaluation
{
    public int Participants { get; set; }
    public decimal Progress { get; set; }
    /// <summary>
    /// These are text names, while the inherited Evaluation columns hold only EvaluationTypeId and
    /// EvaluationStatusId.
    /// </summary>
    public string? EvaluationType {  get; set; }
    public string? EvaluationStatus {  get; set; }
}
public class EvaluationDTO
{
    public int EvaluationId { get; set; }
    public string EvaluationName { get; set; } = default!;
    public string? EvaluationDescription { get; set; }
    public string? EvaluationType { get; set; }
    public string? EvaluationDegrees { get; set; }
    public string? EvaluationStatus {  get; set; }
    public DateTime DueDate { get; set; }
    /// <summary>
    /// Duration is free text, like Evaluation.Duration, not a TimeSpan.
    /// </summary>
    public string Duration { get; set; } = default!;
    public int CountEvaluations {  get; set; } 
    public int FinishedCount { get; set; }
    public decimal ProgressPercentage { get; set; }
    public int RelationLoadId { get; set; }
}
public class Participant
{
    public string FullName { get; set; } = default!;
    public string? Avatar {  get; set; }
    public string Email { get; set; } = default!; 
    public string? EmployeeNumber { get; set; }
    public string Estado { get; set; } = default!;
    public decimal Progreso { get; set; }
    /// <summary>
    /// This is a nullable string, matching the string user ids used in EvaluationUserEvaluation360.
    /// </summary>
    public string? UserEvaluatorId { get; set; }
    public string Position { get; set; } = default!;
}
public class Relation
{
    public int EvaluationUserEvaluation360Id { get; set; }
    public string Estado { get; set; } = default!;
    public decimal Progreso { get; set; }
    public string? Evaluador { get; set; }
    public string? EvaluadorAvatar { get; set; }
    public string? EvaluadorMail { get; set; }
    public string? Evaluado { get; set; }
    public string? EvaluadoAvatar { get; set; }
    public string? EvaluadoMail { get; set; }
    public string TipoRelacion { get; set; } = default!;
    public int RelationLoadId { get; set; }
}
/// <summary>
/// Names a relation row by its key, plus the category it should take. This pair matches the two
/// columns EvaluationUserEvaluation360 keeps for that purpose.
/// </summary>
public class RelationChange
{
    public int EvaluationUserEvaluation360Id { get; set; }
    public int EvaluationCategoryId { get; set; }
}
public class UserEvaluation360DTO
{
    public int EvaluationUserEvaluation360Id { get; set; }
    public string FullName { get; set; } = default!;
    public string Area { get; set; } = default!;
    public string Position { get; set; } = default!;
    public bool Finished { get; set; }
    /// <summary>
    /// This date is nullable, separate from the bool Finished, so a row can report unfinished with
    /// no date.
    /// </summary>
    public DateTime? FinishedDate { get; set; }
    public string? EvaluationCategory {  get; set; }
    public string Avatar { get; set; } = default!;

}
