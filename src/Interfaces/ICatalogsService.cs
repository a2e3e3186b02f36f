/*
 * Declares the lookup lists: evaluation types, relation loads, survey scales and scale options,
 * plus job descriptions and areas scoped by companyId.
 */
using Evaluaciones.Models.Catalogs;
using Evaluaciones.Models.Evaluaciones.Evaluacion;

namespace Evaluaciones.Interfaces
{
    public interface ICatalogsService
    {
        Task<IEnumerable<EvaluationType>> EvaluationTypes();
        Task<IEnumerable<BasicCatalog>> RelationLoads();
        Task<IEnumerable<BasicCatalog>> JobDescriptions(int companyId);
        Task<IEnumerable<BasicCatalog>> Areas(int companyId);
        Task<IEnumerable<BasicCatalog>> SurveyScales();

        Task<IEnumerable<BasicCatalog>> SurveyScalesOptions(int id);
    }
}
