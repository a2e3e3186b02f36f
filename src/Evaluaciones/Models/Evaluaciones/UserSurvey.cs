/*
 * Models a filled survey and its answers. A UserSurvey links a survey to a relation row through
 * EvaluationUserEvaluation360Id, and each UserSurveyResponse points back to it through
 * UserSurveyId with a numeric value.
 */
using Evaluaciones.Models.Evaluaciones.Evaluacion;

namespace Evaluaciones.Models.Evaluaciones.UserSurvey;
public class UserSurvey
{ 
    public int UserSurveyId { get; set; }
    public int SurveyId { get; set; }
    public IEnumerable<EvaluationUserEvaluation360> EvaluationUserEvaluation360s { get; set; } = default!;
    public int EvaluationUserEvaluation360Id { get; set; }
    public int RelationTypeId { get; set; }
    public string? Comment { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class UserSurveyResponse
{
    public int UserSurveyResponseId { get; set; }
    public int UserSurveyId { get; set; }
    public int Value { get; set; }
    public DateTime CreatedAt { get; set; }
}
