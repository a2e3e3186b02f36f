/*
 * Holds the shapes used to configure a survey and to present one filled survey. A configuration
 * ties an evaluation to its question categories and scale options. A filled survey pairs a detail
 * header with the scale options and the questions, each carrying its recorded response id and
 * value.
 */
namespace Evaluaciones.Models.Evaluaciones.Survey.DTOs;
/// <summary>
/// Adds the category's questions to the CategoryQuestion columns it inherits.
/// </summary>
public class CategoryQuestionDTO : CategoryQuestion
{
    public List<SurveyQuestionDTO> Questions { get; set; } = default!;
}

public class SurveyConfiguration
{
    public int EvaluationId { get; set; }
    public IEnumerable<CategoryQuestion> Categories { get; set; } = default!;
    public IEnumerable<SurveyScalaOption> Options { get; set; } = default!;
}

public class SurveyDetailDTO
{
    public int SurveyId { get; set; }
    public int UserSurveyId { get; set; }
    public string Evaluation { get; set; } = default!;
    public string FullName { get; set; } = default!;
    public string Position { get; set; } = default!;
    public string Avatar { get; set; } = default!;
    public string EvaluationCategory { get; set; } = default!;
    public string SurveyName { get; set; } = default!;
    public string? Comment { get; set; }
    public bool Finished { get; set; }
    /// <summary>
    /// FinishedDate is non-nullable here, unlike UserEvaluation360DTO.FinishedDate, so an
    /// unfinished survey still holds a DateTime value.
    /// </summary>
    public DateTime FinishedDate { get; set; }

}
public class SurveyQuestionDTO
{
    public int SurveyQuestionId { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public int UserSurveyResponseId { get; set; }
    public int Value { get; set; }

}
public class SurveyDTO
{
    public SurveyDetailDTO Details { get; set; } = default!;

    public List<SurveyScalaOption> Options { get; set; } = default!;

    /// <summary>
    /// Only Questions starts as an empty list; Details and Options stay null until they are set.
    /// </summary>
    public List<SurveyQuestionDTO> Questions { get; set; } = new();
}

public class SurveyQuestionResponse
{
    public int SurveyQuestionId { get; set; }
    public int Value { get; set; }
}
/// <summary>
/// Title and Description are declared again here, hiding the inherited Survey properties of the
/// same names. Code holding the object as a Survey reads and writes the base properties, not these.
/// </summary>
public class SurveyTemplate : Survey
{
    public string Title { get; set; } = default!;
    public string? Description { get; set; }
    public int Status { get; set; }
}
public class CategoryQuestion
{
    public int CategoryQuestionId { get; set; }
    public int EvaluationId { get; set; }
    public string Name { get; set; } = default!;
    public string? Description { get; set; }
    /// <summary>
    /// ExpectedValue is decimal here, while CardDetail.ExpectedValue is int.
    /// </summary>
    public decimal ExpectedValue { get; set; }
}
