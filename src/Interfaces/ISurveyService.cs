/*
 * Declares survey operations: creating surveys, managing categories and their questions, fetching
 * templates and surveys, and submitting responses.
 */
using Evaluaciones.Models.Evaluaciones.Survey;
using Evaluaciones.Models.Evaluaciones.Survey.DTOs;
using System.Threading.Tasks;

namespace Evaluaciones.Interfaces
{
    public interface ISurveyService
    {
        Task<int> CreateSurvey(Survey s);

        Task<int> CreateCategoryQuestion(CategoryQuestion c);

        Task<int> UpdateCategoryQuestion(int id, CategoryQuestion c);

        Task<int> DeleteCategoryQuestion(int id);

        Task<SurveyDTO> GetSurveysAsync(int id);

        /// <summary>
        /// This is the only method returning bool. The others return an int or DTOs.
        /// </summary>
        Task<bool> SubmitSurvey(SurveyResponseDTO dto);

        Task<IEnumerable<CategoryQuestionDTO>> GetTemplates(int evaluationId);

        Task<int> CreateQuestion(int categoryId, SurveyQuestion q);

        Task<int> UpdateQuestion(int questionId, SurveyQuestion q);

        Task<int> DeleteQuestion(int questionId);
    }
}
