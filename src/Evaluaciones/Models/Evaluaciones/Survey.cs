/*
 * Defines a survey, with its ordered questions and the scale options answers are picked from. The
 * file also defines the plain question record, the submitted answer set and the scale definitions.
 */
namespace Evaluaciones.Models.Evaluaciones.Survey;
public class Question
{
    public int QuestionId { get; set; }
    public string Title { get; set; } = default!;
    public string Description { get; set; } = default!;
}

public class Survey
{
    public int SurveyId { get; set; }
    public string Title { get; set; } = default!;
    public int EvaluationId { get; set; }
    public string? Description { get; set; }
    public IEnumerable<SurveyQuestion> SurveyQuestions { get; set; } = default!;
    /// <summary>
    /// Options and SurveyScaleId both describe the scale. Each option carries a numeric Value and a
    /// label.
    /// </summary>
    public IEnumerable<SurveyScalaOption> Options { get; set; } = default!;
    public int SurveyScaleId { get; set; }
    public bool Active { get; set; }
    public string EstimatedTime { get; set; } = default!;
    public DateTime CreatedAt { get; set; } 
}

public class SurveyQuestion
{
    public int CategoryQuestionId { get; set; }
    public int SurveyQuestionId { get; set; }
    public string Title { get; set; } = default!;
    public string Description { get; set; } = default!;
    /// <summary>
    /// Order gives the question's position within the survey; nothing in this type sorts by it.
    /// </summary>
    public int Order { get; set; }
   

}
public class SurveyResponseDTO
{
    /// <summary>
    /// Ties the answers to one evaluator-evaluated relation by its key, and to the user survey
    /// being filled.
    /// </summary>
    public int EvaluationUserEvaluations360Id { get; set; }
    public string? Comment { get; set; }
    public int UserSurveyId { get; set; }
    /// <summary>
    /// Each response holds a question id and the numeric value chosen. The type lives in the DTOs
    /// sub-namespace, hence the qualified name.
    /// </summary>
    public List<DTOs.SurveyQuestionResponse> Responses { get; set; } = default!;
}

public class SurveyScala
{
    public int SurveyScalaId { get; set; }
    public string Name { get; set; } = default!;
    public IEnumerable<SurveyScalaOption> SurveyScalaOptions { get; set; } = default!;
    public int SurveyScalaOptionId { get; set; }
}
public class SurveyScalaOption
{
    public int SurveyScalaOptionId { get; set; }
    public int Value { get; set; }
    public string Label { get; set; } = default!;
}
