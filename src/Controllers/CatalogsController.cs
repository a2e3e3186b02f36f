/*
 * Exposes read-only catalog lists over HTTP GET under /Catalogs. Each action awaits one
 * ICatalogsService call and returns its sequence as the response body. The class-level Authorize
 * attribute requires a Bearer-authenticated caller for every action. Areas and JobDescriptions
 * pass the caller's CompanyId claim to the service; the other actions use no caller data.
 */
using Evaluaciones.Interfaces;
using Evaluaciones.Models.Catalogs;
using Evaluaciones.Models.Evaluaciones.Evaluacion;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;

namespace Evaluaciones.Controllers;

[Authorize(AuthenticationSchemes = "Bearer")]
[Route("/[controller]")]
[ApiController]
public class CatalogsController(ICatalogsService catalogsService) : ControllerBase
{
    private readonly ICatalogsService _catalogsService = catalogsService;

    [HttpGet]
    [Route("EvaluationTypes")]
    public async Task<IEnumerable<EvaluationType>> GetEvaluationTypes()
    {
        var evaluationTypes = await _catalogsService.EvaluationTypes();
        return evaluationTypes;
    }

    [HttpGet]
    [Route("RelationLoads")]
    public async Task<IEnumerable<BasicCatalog>> GetRelationLoads()
    {
        var relationLoads = await _catalogsService.RelationLoads();
        return relationLoads;
    }

    [HttpGet]
    [Route("Areas")]
    public async Task<IEnumerable<BasicCatalog>> GetAreas()
    {
        // The CompanyId claim is parsed directly to int. A token without the claim passes null,
        // and a non-numeric value fails to parse, so in either case int.Parse throws before the
        // service is called.
        var companyId = int.Parse(User.FindFirst("CompanyId")?.Value!);
        var areas = await _catalogsService.Areas(companyId);
        return areas;
    }

    [HttpGet]
    [Route("JobDescriptions")]
    public async Task<IEnumerable<BasicCatalog>> JobDescriptions()
    {
        // Uses the same claim lookup as GetAreas, so the service receives the caller's company.
        var companyId = int.Parse(User.FindFirst("CompanyId")?.Value!);
        var jobDescriptions = await _catalogsService.JobDescriptions(companyId);
        return jobDescriptions;
    }

    [HttpGet]
    [Route("SurveyScales")]
    public async Task<IEnumerable<BasicCatalog>> SurveyScales()
    {
        var scales = await _catalogsService.SurveyScales();
        return scales;
    }

    /// <summary>
    /// Overloads the parameterless SurveyScales. The distinct routes decide which overload a
    /// request reaches, and id comes from the URL segment.
    /// </summary>
    [HttpGet]
    [Route("SurveyScalesOptions/{id}")]
    public async Task<IEnumerable<BasicCatalog>> SurveyScales(int id)
    {
        var scales = await _catalogsService.SurveyScalesOptions(id);
        return scales;
    }
}
