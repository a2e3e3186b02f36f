/*
 * Holds a question identifier paired with the order position it should take.
 */
namespace Evaluaciones.Models.Evaluaciones.Survey.DTOs
{
    public class QuestionOrderDTO
    {
        public int QuestionId { get; set; }
        public int NewOrder { get; set; }
    }
}
