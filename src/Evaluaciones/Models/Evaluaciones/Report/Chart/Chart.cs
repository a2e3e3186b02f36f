/*
 * Holds one chart point: a title, its value and an optional expected value.
 */
namespace Evaluaciones.Models.Evaluaciones.Report.Chart;
public class ChartResult
{
    public string Title { get; set; } = default!;
    public float Value { get; set; }
    public float? ExpectedValue { get; set; }
}
