/*
 * Shapes a summary card. CardDetail holds a title, an expected value, an average and completion
 * counts alongside a list of EvaluationSummary rows, each carrying its own value and completion
 * figures per evaluation category.
 */
namespace Evaluaciones.Models.Evaluaciones.Report.Summary;
public class CardDetail
{

    public string Title { get; set; } = default!;
    public int ExpectedValue { get; set; }
    /// <summary>
    /// Average is double, while each row's Value is decimal.
    /// </summary>
    public double Average { get; set; }
    public int Count { get; set; }
    public IEnumerable<EvaluationSummary> Questions { get; set; } = default!;
    public int CompletedCount { get; set; }
    public decimal PercentageCompleted { get; set; }
}

public class EvaluationSummary
{
    public string Title { get; set; } = default!;
    public decimal Value { get; set; }
    public int EvaluationCategoryId { get; set; }
    public string EvaluationCategory { get; set; } = default!;
    public int Evaluadores { get; set; }
    public int Completados { get; set; }
    public decimal PorcentajeCompletado { get; set; }
}
