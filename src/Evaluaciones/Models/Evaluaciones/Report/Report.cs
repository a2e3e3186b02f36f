/*
 * Shapes the header of a per-user report by nesting. UserReportDTO wraps ReportHeader, which joins
 * the user's profile fields, an average and a completion figure with its evaluator count.
 */
namespace Evaluaciones.Models.Evaluaciones.Report;
public class Completition 
{
    public int Evaluators { get; set; }
    public float CompletitionValue { get; set; }
}
public class User
{
    public string? Avatar { get; set; }
    public string? FullName { get; set; }
    public string? Area { get; set; }
    public string? Position { get; set; }
    public string? EmployeeNumber { get; set; } 
}
public class ReportHeader
{
    public User User { get; set; } = default!;
    public float Average { get; set; }
    public Completition Completition { get; set; } = default!;
}
public class UserReportDTO
{ 
    public ReportHeader ReportHeader { get; set; } = default!;
}
