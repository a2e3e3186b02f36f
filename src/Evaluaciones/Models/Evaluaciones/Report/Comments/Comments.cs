/*
 * Pairs one comment text with the name of an evaluation category.
 */
namespace Evaluaciones.Models.Evaluaciones.Report.Comments;
public class CommentDTO
{ 
    public string Comment { get; set; } = default!;
    public string EvaluationCategory { get; set; } = default!;
}
