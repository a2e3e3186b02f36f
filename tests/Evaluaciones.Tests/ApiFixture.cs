using System.Net.Http.Headers;
using System.Net.Http.Json;
using Evaluaciones.Models.Evaluaciones.Evaluacion.DTOs;
using Evaluaciones.Models.Evaluaciones.Survey.DTOs;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SignInStandIn;
using SqlServerStandIn;

namespace Evaluaciones.Tests;

/// <summary>The SQL Server stand-in on a free port with the program's schema and the ItGov sample, and the program pointed at it.</summary>
public sealed class ApiFixture : IDisposable
{
    private readonly TdsServer _sqlServer = TdsServer.Start(0,
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Evaluaciones.sql")),
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ItGov.sql")));
    private readonly WebApplicationFactory<Program> _factory;

    public ApiFixture()
    {
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.UseSetting(
            "ConnectionStrings:DefaultConnection", $"Server=tcp:127.0.0.1,{_sqlServer.Port};User Id=tests;Password=tests;Encrypt=False"));
    }

    public HttpClient Anonymous() => _factory.CreateClient();

    /// <summary>A client with a token from the sign-in stand-in, signed with the program's Jwt:Key unless another key is given.</summary>
    public HttpClient Client(string userId = "u-100", int companyId = 1, string? key = null)
    {
        var client = _factory.CreateClient();
        // The key comes from the program's own configuration, so the token validates unless a test
        // passes a different key.
        key ??= _factory.Services.GetRequiredService<IConfiguration>()["Jwt:Key"]!;
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", TokenIssuer.Issue(key, userId, companyId));
        return client;
    }

    public async Task<T> GetAsync<T>(string url, HttpClient? client = null) => (await (client ?? Client()).GetFromJsonAsync<T>(url))!;

    public async Task<int> CreateEvaluationAsync(string name)
    {
        var client = Client();
        (await client.PostAsJsonAsync("/Evaluation", new { name, evaluationTypeId = 1, relationLoadId = 4, duration = "30 minutos" })).EnsureSuccessStatusCode();
        var all = await client.GetFromJsonAsync<List<AdminEvaluationsDTO>>("/Evaluation/GetAll");
        // Single throws if two of company 1's evaluations share the name, so each test uses its
        // own "Job N" name.
        return all!.Single(e => e.Name == name).EvaluationId;
    }

    /// <summary>An evaluation with its survey (scale 1 to 5), one competency with two questions, and the people's self-evaluation rows.</summary>
    public async Task<Scenario> CreateEvaluationWithSurveyAsync(string name, params string[] userIds)
    {
        var client = Client();
        var id = await CreateEvaluationAsync(name);
        (await client.PostAsJsonAsync("/Survey", new
        {
            title = $"Encuesta {name}", evaluationId = id, surveyScaleId = 1, active = true, estimatedTime = "20 min",
            createdAt = DateTime.Now, surveyQuestions = Array.Empty<object>(), options = Array.Empty<object>(),
        })).EnsureSuccessStatusCode();
        await client.PostAsJsonAsync("/Survey/category", new { evaluationId = id, name = "Comunicación" });
        // Single assumes the new evaluation has only this one category; the question routes need
        // its id.
        var category = (await TemplateAsync(id)).Single().CategoryQuestionId;
        await client.PostAsJsonAsync($"/Survey/category/{category}/question", new { title = "Escucha", description = "Escucha a los demás" });
        await client.PostAsJsonAsync($"/Survey/category/{category}/question", new { title = "Explica", description = "Explica con claridad" });
        // Participants are added after the survey exists because each row takes the evaluation's
        // survey when it is created. The tests read the returned row ids in the order of userIds.
        var rows = await (await client.PostAsJsonAsync("/Evaluation/add-participants", new { evaluationId = id, userIds })).Content.ReadFromJsonAsync<int[]>();
        var questions = (await TemplateAsync(id)).Single().Questions.Select(q => q.SurveyQuestionId).ToArray();
        return new Scenario(id, category, questions, rows!);
    }

    public Task<List<CategoryQuestionDTO>> TemplateAsync(int evaluationId) => GetAsync<List<CategoryQuestionDTO>>($"/Survey/templates/{evaluationId}");

    /// <summary>Answers the row's questions in order with the values.</summary>
    public async Task SubmitAsync(Scenario scenario, int row, string? comment, params int[] values)
    {
        // Value i answers Questions[i], so passing more values than questions throws while the
        // request body is serialized.
        var responses = values.Select((value, i) => new { surveyQuestionId = scenario.Questions[i], value });
        (await Client().PostAsJsonAsync("/Survey/submit", new { evaluationUserEvaluations360Id = row, comment, responses })).EnsureSuccessStatusCode();
    }

    public void Dispose()
    {
        _factory.Dispose();
        _sqlServer.Dispose();
    }
}

public sealed record Scenario(int Id, int CategoryId, int[] Questions, int[] Rows);

/// <summary>
/// xUnit makes one ApiFixture for all test classes in this collection and runs them one at a time,
/// so they all see the same growing database.
/// </summary>
[CollectionDefinition("api")]
public sealed class ApiCollection : ICollectionFixture<ApiFixture>;
