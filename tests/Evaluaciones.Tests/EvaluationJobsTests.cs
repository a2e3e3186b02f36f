/*
 * Checks the catalog and evaluation endpoints end to end against the sample data, plus one service
 * rule that runs against a fake repository. Each test builds its own evaluation through ApiFixture
 * and reads it back by its new id or name, because all tests in the collection write to the same
 * database and earlier evaluations remain in it. Tokens default to u-100 of company 1, and tests
 * switch user or company through api.Client to check what each token may see.
 */
using System.Data;
using System.Net;
using System.Net.Http.Json;
using Evaluaciones.Models.Catalogs;
using Evaluaciones.Models.Evaluaciones.Evaluacion;
using Evaluaciones.Models.Evaluaciones.Evaluacion.DTOs;
using Evaluaciones.Models.Evaluaciones.Survey.DTOs;
using Evaluaciones.Services;

namespace Evaluaciones.Tests;

/// <summary>Jobs 1-22: catalogs, evaluations, participants and relations, over HTTP.</summary>
[Collection("api")]
public class EvaluationJobsTests(ApiFixture api)
{
    /// <summary>
    /// Reduces a catalog to its labels, so one array comparison checks both the content and the
    /// order.
    /// </summary>
    private static string[] Labels(IEnumerable<BasicCatalog> catalog) => catalog.Select(c => c.Label).ToArray();

    [Fact]
    public async Task EvaluationTypes_AreTheSeededTypes()
    {
        var types = await api.GetAsync<List<EvaluationType>>("/Catalogs/EvaluationTypes");
        Assert.Contains(types, t => t.Name == "Desempeño" && t.Active && t.Color == "#1976D2");
    }

    [Fact]
    public async Task RelationLoads_AreTheSeededLoads() =>
        Assert.Equal(["90°", "180°", "270°", "360°"], Labels(await api.GetAsync<List<BasicCatalog>>("/Catalogs/RelationLoads")));

    /// <summary>
    /// The company comes from the token, so a company-2 token selects that company's areas.
    /// </summary>
    [Fact]
    public async Task Areas_AreThoseOfTheTokensCompany() =>
        Assert.Equal(["Operaciones", "Ventas"], Labels(await api.GetAsync<List<BasicCatalog>>("/Catalogs/Areas", api.Client("u-200", 2))));

    /// <summary>
    /// With the default token this gives company 1's job descriptions, in the order the endpoint
    /// returns them.
    /// </summary>
    [Fact]
    public async Task JobDescriptions_AreThoseOfTheTokensCompany() =>
        Assert.Equal(["Gerente de Recursos Humanos", "Desarrolladora", "Analista Financiero"],
            Labels(await api.GetAsync<List<BasicCatalog>>("/Catalogs/JobDescriptions")));

    [Fact]
    public async Task SurveyScales_AreTheSeededScales() =>
        Assert.Equal(["Frecuencia (1 a 5)", "Acuerdo (1 a 4)"], Labels(await api.GetAsync<List<BasicCatalog>>("/Catalogs/SurveyScales")));

    /// <summary>
    /// Scale 2 has four options; CreateSurvey_IsTheSurveyOfTheRowsAddedAfterIt relies on that
    /// count.
    /// </summary>
    [Fact]
    public async Task SurveyScalesOptions_AreThoseOfTheScale() =>
        Assert.Equal(["Totalmente en desacuerdo", "En desacuerdo", "De acuerdo", "Totalmente de acuerdo"],
            Labels(await api.GetAsync<List<BasicCatalog>>("/Catalogs/SurveyScalesOptions/2")));

    [Fact]
    public async Task CreateEvaluation_StoresItActiveForTheTokensCompanyAndUser()
    {
        var client = api.Client("u-101");
        var response = await client.PostAsJsonAsync("/Evaluation",
            new { name = "Job 7", evaluationTypeId = 2, relationLoadId = 3, dueDate = new DateTime(2027, 1, 31), duration = "45 minutos" });
        // The response value is not used as the evaluation's id; the test finds the stored
        // evaluation by its unique name.
        Assert.Equal(1, await response.Content.ReadFromJsonAsync<int>());
        var stored = (await api.GetAsync<List<AdminEvaluationsDTO>>("/Evaluation/GetAll", client)).Single(e => e.Name == "Job 7");
        // Neither the status nor the creator is in the request, so status 2 and "u-101" are set by
        // the program from the token. Type 2 reads back as "Competencias".
        Assert.Equal((2, 1, "u-101", "Competencias", new DateTime(2027, 1, 31)),
            (stored.EvaluationStatusId, stored.CompanyId, stored.CreatedBy, stored.EvaluationType, stored.DueDate));
    }

    [Fact]
    public async Task UpdateEvaluation_ChangesItsFields()
    {
        var id = await api.CreateEvaluationAsync("Job 8");
        // Type 3 reads back as "Liderazgo", and load 1 as "90°", the first seeded load.
        var response = await api.Client().PutAsJsonAsync($"/Evaluation/{id}", new { name = "Job 8 v2", evaluationTypeId = 3, relationLoadId = 1, duration = "1 hora" });
        Assert.True(await response.Content.ReadFromJsonAsync<bool>());
        var evaluation = await api.GetAsync<EvaluationDTO>($"/Evaluation/byId/{id}");
        Assert.Equal(("Job 8 v2", "Liderazgo", "90°", "1 hora"), (evaluation.EvaluationName, evaluation.EvaluationType, evaluation.EvaluationDegrees, evaluation.Duration));
    }

    [Fact]
    public async Task GetAll_CountsParticipantsAndProgressOfTheCompanysEvaluations()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 9", "u-100", "u-101");
        await api.SubmitAsync(scenario, scenario.Rows[0], null, 3, 3);
        var evaluation = (await api.GetAsync<List<AdminEvaluationsDTO>>("/Evaluation/GetAll")).Single(e => e.EvaluationId == scenario.Id);
        // There are two rows and one is answered, so Participants is 2 and Progress is 1 of 2 =
        // 50, shown as "En curso".
        Assert.Equal((2, 50m, "En curso"), (evaluation.Participants, evaluation.Progress, evaluation.EvaluationStatus));
        // A company-2 token must not see this company-1 evaluation.
        Assert.DoesNotContain(await api.GetAsync<List<AdminEvaluationsDTO>>("/Evaluation/GetAll", api.Client("u-200", 2)), e => e.EvaluationId == scenario.Id);
    }

    [Fact]
    public async Task MyEvaluations_AreThoseInWhichTheUserEvaluates()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 10", "u-102");
        var mine = (await api.GetAsync<List<EvaluationDTO>>("/Evaluation", api.Client("u-102"))).Single(e => e.EvaluationId == scenario.Id);
        // u-102 has one row, their self-evaluation, and has answered none. Relation load 4, set by
        // CreateEvaluationAsync, reads as "360°".
        Assert.Equal(("Job 10", 1, 0, "360°"), (mine.EvaluationName, mine.CountEvaluations, mine.FinishedCount, mine.EvaluationDegrees));
        // u-103 has no row in this evaluation, so it is not among theirs.
        Assert.DoesNotContain(await api.GetAsync<List<EvaluationDTO>>("/Evaluation", api.Client("u-103")), e => e.EvaluationId == scenario.Id);
    }

    [Fact]
    public async Task MyEvaluationById_CountsTheUsersRowsOrAllRowsForAnAdmin()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 11", "u-100", "u-101");
        // Without isAdmin only the caller's (u-100's) row counts, giving 1; with isAdmin=true both
        // rows count, giving 2.
        Assert.Equal(1, (await api.GetAsync<EvaluationDTO>($"/Evaluation/{scenario.Id}")).CountEvaluations);
        Assert.Equal(2, (await api.GetAsync<EvaluationDTO>($"/Evaluation/{scenario.Id}?isAdmin=true")).CountEvaluations);
    }

    [Fact]
    public async Task EvaluationById_CountsAllRowsAndTheFinishedOnes()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 12", "u-100", "u-101");
        // Rows[1] is u-101's self-evaluation. Once it is answered there are 2 rows, 1 finished,
        // and 1 of 2 = 50.
        await api.SubmitAsync(scenario, scenario.Rows[1], null, 4, 4);
        var evaluation = await api.GetAsync<EvaluationDTO>($"/Evaluation/byId/{scenario.Id}");
        Assert.Equal((2, 1, 50m), (evaluation.CountEvaluations, evaluation.FinishedCount, evaluation.ProgressPercentage));
    }

    [Fact]
    public async Task Detail_ListsThePeopleTheUserEvaluates()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 13", "u-101", "u-102");
        // u-101 evaluates only themselves here, so the list holds just their own row, Rows[0].
        var row = Assert.Single(await api.GetAsync<List<UserEvaluation360DTO>>($"/Evaluation/detail/{scenario.Id}", api.Client("u-101")));
        Assert.Equal((scenario.Rows[0], "Carlos Ruiz", "Tecnología", "Autoevaluación", false),
            (row.EvaluationUserEvaluation360Id, row.FullName, row.Area, row.EvaluationCategory, row.Finished));
    }

    [Fact]
    public async Task Participants_AreThePeopleEvaluatedWithTheirProgress()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 14", "u-100", "u-103");
        await api.SubmitAsync(scenario, scenario.Rows[1], null, 2, 2);
        var participants = await api.GetAsync<List<Participant>>($"/Evaluation/{scenario.Id}/participants");
        // Only u-103's row is answered, so they show "Completado" at 100 while u-100 stays
        // "Pendiente" at 0.
        Assert.Equal(["u-100 Pendiente 0", "u-103 Completado 100"], participants.Select(p => $"{p.UserEvaluatorId} {p.Estado} {p.Progreso:0}"));
        Assert.Equal("jorge.diaz@empresa1.test", participants[1].Email);
    }

    [Fact]
    public async Task Relations_ListEachRowWithItsPeopleAndCategory()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 15", "u-102");
        var relation = Assert.Single(await api.GetAsync<List<Relation>>($"/Evaluation/{scenario.Id}/relations"));
        // On a self-evaluation the evaluator and the evaluated person are the same. RelationLoadId
        // 4 is the load set by CreateEvaluationAsync.
        Assert.Equal(("Ana Torres", "Ana Torres", "Autoevaluación", "Pendiente", 4),
            (relation.Evaluador, relation.Evaluado, relation.TipoRelacion, relation.Estado, relation.RelationLoadId));
    }

    [Fact]
    public async Task RemoveParticipant_DeletesTheirRows()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 16", "u-100", "u-101");
        // Removing u-101 deletes their one unanswered row and leaves u-100.
        var response = await api.Client().DeleteAsync($"/Evaluation/participant/{scenario.Id}/u-101");
        Assert.Equal(1, await response.Content.ReadFromJsonAsync<int>());
        Assert.Equal(["u-100"], (await api.GetAsync<List<Participant>>($"/Evaluation/{scenario.Id}/participants")).Select(p => p.UserEvaluatorId));
    }

    [Fact]
    public async Task RemoveParticipant_WithAnswersFails_UntilTheirResultsAreRemoved()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 17", "u-101");
        await api.SubmitAsync(scenario, scenario.Rows[0], null, 5, 4);
        var refused = await api.Client().DeleteAsync($"/Evaluation/participant/{scenario.Id}/u-101");
        // Once the row has answers, the plain delete is refused with a 500 that carries this
        // message. The relations route then removes them, after which no participant remains.
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Contains("No se puede eliminar el participante", await refused.Content.ReadAsStringAsync());
        var removed = await api.Client().DeleteAsync($"/Evaluation/participant/relations/{scenario.Id}/u-101");
        Assert.Equal(2, await removed.Content.ReadFromJsonAsync<int>());
        Assert.Empty(await api.GetAsync<List<Participant>>($"/Evaluation/{scenario.Id}/participants"));
    }

    /// <summary>Records the commands it runs; DeleteResults times out.</summary>
    private sealed class DeleteResultsTimesOut : UnsupportedRepository
    {
        /// <summary>
        /// Commands keeps the calls in order, so the test can see which steps ran.
        /// </summary>
        public List<string> Commands { get; } = [];
        public override Task<int> ExecuteNonQueryAsync(string command, Dictionary<string, object>? parameters = null, CommandType commandType = CommandType.Text)
        {
            Commands.Add(command);
            // The throw expression throws from the call itself rather than returning a faulted
            // task.
            return command == "DeleteResults" ? throw new TimeoutException(command) : Task.FromResult(1);
        }
    }

    [Fact]
    public async Task RemoveResults_WhenDeletingTheAnswersFails_KeepsTheParticipantAndReportsThatError()
    {
        var repository = new DeleteResultsTimesOut();
        // ThrowsAsync matches the exact type, so the service must throw a plain Exception that
        // wraps the timeout as its InnerException.
        var error = await Assert.ThrowsAsync<Exception>(() => new EvaluationService(repository).RemoveResults(1, "u-101"));
        Assert.IsType<TimeoutException>(error.InnerException);
        // Only DeleteResults was sent. After it fails, no further command (such as one removing
        // the participant) is issued.
        Assert.Equal(["DeleteResults"], repository.Commands);
    }

    [Fact]
    public async Task RemoveRelation_DeletesTheRowsById()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 18", "u-100", "u-101", "u-102");
        // HttpClient.DeleteAsync takes no body, so the ids of the first two rows are sent as JSON
        // in a hand-built DELETE request.
        var request = new HttpRequestMessage(HttpMethod.Delete, "/Evaluation/relation") { Content = JsonContent.Create(scenario.Rows[..2]) };
        Assert.Equal(2, await (await api.Client().SendAsync(request)).Content.ReadFromJsonAsync<int>());
        // Only the third row, u-102's, is left.
        Assert.Equal([scenario.Rows[2]], (await api.GetAsync<List<Relation>>($"/Evaluation/{scenario.Id}/relations")).Select(r => r.EvaluationUserEvaluation360Id));
    }

    [Fact]
    public async Task AddParticipant_AddsTheirSelfEvaluationWithTheEvaluationsSurvey()
    {
        // No users are passed, so the evaluation starts with no rows; the single add-participant
        // route then adds u-103's self-evaluation.
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 19");
        var response = await api.Client().PostAsync($"/Evaluation/add-participant/{scenario.Id}/u-103", null);
        Assert.Equal(1, await response.Content.ReadFromJsonAsync<int>());
        Assert.Equal(["Jorge Díaz"], (await api.GetAsync<List<Participant>>($"/Evaluation/{scenario.Id}/participants")).Select(p => p.FullName));
        var relation = Assert.Single(await api.GetAsync<List<Relation>>($"/Evaluation/{scenario.Id}/relations"));
        Assert.Equal(("Jorge Díaz", "Jorge Díaz", "Autoevaluación"), (relation.Evaluador, relation.Evaluado, relation.TipoRelacion));
        // The new row is tied to the survey created before it, whose title is "Encuesta Job 19".
        var survey = await api.GetAsync<SurveyDTO>($"/Survey/{relation.EvaluationUserEvaluation360Id}");
        Assert.Equal("Encuesta Job 19", survey.Details.SurveyName);
    }

    [Fact]
    public async Task NotInEvaluation_AreTheCompanysOtherUsers()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 20", "u-100", "u-101");
        var others = await api.GetAsync<List<Participant>>($"/Evaluation/users-not-in-evaluation/{scenario.Id}");
        // Company 1's users who are not in this evaluation are exactly u-102 and u-103.
        Assert.Equal(["u-102", "u-103"], others.Select(p => p.UserEvaluatorId));
    }

    [Fact]
    public async Task ChangeRelation_SetsTheRowsCategory()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 21", "u-100");
        // Relation category 4 reads back as "Jefe Directo".
        var response = await api.Client().PutAsJsonAsync("/Evaluation/change-relation", new { evaluationUserEvaluation360Id = scenario.Rows[0], evaluationCategoryId = 4 });
        Assert.Equal(1, await response.Content.ReadFromJsonAsync<int>());
        Assert.Equal("Jefe Directo", Assert.Single(await api.GetAsync<List<Relation>>($"/Evaluation/{scenario.Id}/relations")).TipoRelacion);
    }

    [Fact]
    public async Task AddParticipants_AddsTheCompanysListedUsersOnce()
    {
        // u-200 is passed under a company-1 token and gets no row, so this call makes only u-100's
        // row.
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 22", "u-100", "u-200");
        // The second call lists u-100, who already has a row, and u-101, who is new.
        var again = await api.Client().PostAsJsonAsync("/Evaluation/add-participants", new { evaluationId = scenario.Id, userIds = new[] { "u-100", "u-101" } });
        var relations = await api.GetAsync<List<Relation>>($"/Evaluation/{scenario.Id}/relations");
        Assert.Equal(["Laura Méndez", "Carlos Ruiz"], relations.Select(r => r.Evaluado));
        // Only one row exists for u-100, and it is the only row from the first call, so neither
        // u-200 nor a duplicate was added.
        Assert.Equal([relations[0].EvaluationUserEvaluation360Id], scenario.Rows);
        // u-101's new row id is in the second call's response.
        Assert.Contains(relations[1].EvaluationUserEvaluation360Id, (await again.Content.ReadFromJsonAsync<int[]>())!);
    }
}
