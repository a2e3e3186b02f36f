/*
 * Drives the survey, report and remaining endpoints over HTTP against the shared sample database.
 * Most tests build an evaluation with one competency of two questions through ApiFixture, answer a
 * row with SubmitAsync, and read the result back through the survey or report routes. Report tests
 * add a second row for the same person so that one of two rows is finished, which fixes the
 * expected completion at 50. The last tests cover routes outside the evaluation flow: the
 * anonymous forecast, the Swagger document, token refusal and request validation.
 */
using System.Net;
using System.Net.Http.Json;
using Evaluaciones.Models.Evaluaciones.Evaluacion.DTOs;
using Evaluaciones.Models.Evaluaciones.Report;
using Evaluaciones.Models.Evaluaciones.Report.Chart;
using Evaluaciones.Models.Evaluaciones.Report.Comments;
using Evaluaciones.Models.Evaluaciones.Report.Summary;
using Evaluaciones.Models.Evaluaciones.Survey.DTOs;

namespace Evaluaciones.Tests;

/// <summary>Jobs 23-39: surveys, reports, and what is around them, over HTTP.</summary>
[Collection("api")]
public class SurveyAndReportJobsTests(ApiFixture api)
{
    /// <summary>
    /// Flattens every category's question titles, in template order.
    /// </summary>
    private async Task<string[]> QuestionTitles(int evaluationId) =>
        (await api.TemplateAsync(evaluationId)).SelectMany(c => c.Questions).Select(q => q.Title!).ToArray();

    [Fact]
    public async Task CreateSurvey_IsTheSurveyOfTheRowsAddedAfterIt()
    {
        var id = await api.CreateEvaluationAsync("Job 23");
        // The evaluation has no survey yet. This one uses scale 2, which has four options.
        var response = await api.Client().PostAsJsonAsync("/Survey", new
        {
            title = "Clima 2026", evaluationId = id, surveyScaleId = 2, active = true, estimatedTime = "10 min",
            createdAt = DateTime.Now, surveyQuestions = Array.Empty<object>(), options = Array.Empty<object>(),
        });
        Assert.Equal(1, await response.Content.ReadFromJsonAsync<int>());
        // The row is added after the survey, so it is tied to it: reading the survey through the
        // row gives "Clima 2026" with scale 2's four options.
        await api.Client().PostAsync($"/Evaluation/add-participant/{id}/u-100", null);
        var row = Assert.Single(await api.GetAsync<List<Relation>>($"/Evaluation/{id}/relations")).EvaluationUserEvaluation360Id;
        var survey = await api.GetAsync<SurveyDTO>($"/Survey/{row}");
        Assert.Equal(("Clima 2026", 4), (survey.Details.SurveyName, survey.Options.Count));
    }

    [Fact]
    public async Task CreateCategory_AddsItToTheTemplateWithoutQuestions()
    {
        var id = await api.CreateEvaluationAsync("Job 24");
        // This request includes a description, while ApiFixture posts its categories without one.
        var response = await api.Client().PostAsJsonAsync("/Survey/category", new { evaluationId = id, name = "Liderazgo", description = "Guía al equipo" });
        Assert.Equal(1, await response.Content.ReadFromJsonAsync<int>());
        var category = Assert.Single(await api.TemplateAsync(id));
        Assert.Equal(("Liderazgo", "Guía al equipo", id), (category.Name, category.Description, category.EvaluationId));
        Assert.Empty(category.Questions);
    }

    [Fact]
    public async Task UpdateCategory_RenamesIt()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 25");
        await api.Client().PutAsJsonAsync($"/Survey/category/{scenario.CategoryId}", new { evaluationId = scenario.Id, name = "Comunicación efectiva" });
        // The template still holds its one category, now under the new name.
        Assert.Equal("Comunicación efectiva", Assert.Single(await api.TemplateAsync(scenario.Id)).Name);
    }

    [Fact]
    public async Task DeleteCategory_RemovesItFromTheTemplate()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 26");
        // A second category is added so the test can show that deleting it leaves only
        // "Comunicación".
        await api.Client().PostAsJsonAsync("/Survey/category", new { evaluationId = scenario.Id, name = "Sobrante" });
        var extra = (await api.TemplateAsync(scenario.Id)).Single(c => c.Name == "Sobrante").CategoryQuestionId;
        Assert.Equal(1, await (await api.Client().DeleteAsync($"/Survey/category/{extra}")).Content.ReadFromJsonAsync<int>());
        Assert.Equal(["Comunicación"], (await api.TemplateAsync(scenario.Id)).Select(c => c.Name));
    }

    [Fact]
    public async Task Templates_NestTheQuestionsInTheirCategory()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 27");
        var category = Assert.Single(await api.TemplateAsync(scenario.Id));
        // The template's category id matches the one ApiFixture used in the question routes.
        Assert.Equal((scenario.CategoryId, "Comunicación"), (category.CategoryQuestionId, category.Name));
        Assert.Equal(["Escucha a los demás", "Explica con claridad"], category.Questions.Select(q => q.Description));
    }

    [Fact]
    public async Task Survey_ReadsTheRowTheQuestionsAndTheScaleOptions()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 28", "u-102");
        var survey = await api.GetAsync<SurveyDTO>($"/Survey/{scenario.Rows[0]}");
        Assert.Equal(("Job 28", "Ana Torres", "Autoevaluación", "Encuesta Job 28", false),
            (survey.Details.Evaluation, survey.Details.FullName, survey.Details.EvaluationCategory, survey.Details.SurveyName, survey.Details.Finished));
        // The questions come back in the order ApiFixture recorded them.
        Assert.Equal(scenario.Questions, survey.Questions.Select(q => q.SurveyQuestionId));
        // Scale 1, the one ApiFixture sets, gives options valued 1 to 5.
        Assert.Equal([1, 2, 3, 4, 5], survey.Options.Select(o => o.Value));
    }

    [Fact]
    public async Task Submit_StoresTheAnswersAndFinishesTheRowWithItsComment()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 29", "u-100");
        await api.SubmitAsync(scenario, scenario.Rows[0], "Buen trabajo", 4, 2);
        var survey = await api.GetAsync<SurveyDTO>($"/Survey/{scenario.Rows[0]}");
        // Submitting marks the row finished, stores its comment and sets FinishedDate to today;
        // the answers 4 and 2 come back on their questions in order.
        Assert.Equal((true, "Buen trabajo", DateTime.Today), (survey.Details.Finished, survey.Details.Comment, survey.Details.FinishedDate.Date));
        Assert.Equal([4, 2], survey.Questions.Select(q => q.Value));
    }

    [Fact]
    public async Task CreateQuestion_AddsItToItsCategory()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 30");
        var response = await api.Client().PostAsJsonAsync($"/Survey/category/{scenario.CategoryId}/question", new { title = "Pregunta", description = "Nueva" });
        var questions = (await api.TemplateAsync(scenario.Id)).Single().Questions;
        // The response is the new question's id, which is last in the category's template.
        Assert.Equal(questions.Last().SurveyQuestionId, await response.Content.ReadFromJsonAsync<int>());
        Assert.Equal(["Escucha", "Explica", "Pregunta"], questions.Select(q => q.Title));
    }

    [Fact]
    public async Task UpdateQuestion_ChangesItsTitle()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 31");
        await api.Client().PutAsJsonAsync($"/Survey/question/{scenario.Questions[0]}", new { title = "Escucha activa", description = "d" });
        // Only the first question changes; the second keeps "Explica".
        Assert.Equal(["Escucha activa", "Explica"], await QuestionTitles(scenario.Id));
    }

    [Fact]
    public async Task DeleteQuestion_RemovesItFromTheTemplate()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 32");
        Assert.Equal(1, await (await api.Client().DeleteAsync($"/Survey/question/{scenario.Questions[1]}")).Content.ReadFromJsonAsync<int>());
        // Deleting the second question leaves only the first.
        Assert.Equal(["Escucha"], await QuestionTitles(scenario.Id));
    }

    [Fact]
    public async Task ReportHeader_AveragesTheAnswersAboutThePerson()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 33", "u-103");
        // A second add-participant call for u-103 gives them a second, unanswered row, so two rows
        // are about them and one is finished.
        await api.Client().PostAsync($"/Evaluation/add-participant/{scenario.Id}/u-103", null);
        await api.SubmitAsync(scenario, scenario.Rows[0], null, 4, 5);
        var header = await api.GetAsync<ReportHeader>($"/EvaluationReport/header/{scenario.Id}/u-103");
        Assert.Equal(("Jorge Díaz", "Finanzas", "Analista Financiero", "E103"), (header.User.FullName, header.User.Area, header.User.Position, header.User.EmployeeNumber));
        // The average of the answers about u-103 is (4 + 5) / 2 = 4.5, and completion is 1 of 2
        // rows = 50.
        Assert.Equal((4.5f, 2, 50f), (header.Average, header.Completition.Evaluators, header.Completition.CompletitionValue));
    }

    [Fact]
    public async Task Chart_AveragesEachCompetencyFromOneRelationCategory()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 34", "u-101");
        // The row moves to relation category 2 before it is answered, so its answers count only
        // for that category.
        await api.Client().PutAsJsonAsync("/Evaluation/change-relation", new { evaluationUserEvaluation360Id = scenario.Rows[0], evaluationCategoryId = 2 });
        await api.SubmitAsync(scenario, scenario.Rows[0], null, 3, 4);
        var chart = Assert.Single(await api.GetAsync<List<ChartResult>>($"/EvaluationReport/chart/{scenario.Id}/u-101/2"));
        // Competency "Comunicación" averages 3 and 4 to 3.5. Category 1 has no answered rows here,
        // so its chart is empty.
        Assert.Equal(("Comunicación", 3.5f), (chart.Title, chart.Value));
        Assert.Empty(await api.GetAsync<List<ChartResult>>($"/EvaluationReport/chart/{scenario.Id}/u-101/1"));
    }

    [Fact]
    public async Task Summary_CardCountsEvaluatorsFinishedAndTheirPercentage()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 35", "u-102");
        await api.Client().PostAsync($"/Evaluation/add-participant/{scenario.Id}/u-102", null);
        await api.SubmitAsync(scenario, scenario.Rows[0], null, 5, 3);
        var card = Assert.Single(await api.GetAsync<List<CardDetail>>($"/EvaluationReport/summary/{scenario.Id}/u-102"));
        // u-102 has two self-evaluation rows and one is answered with 5 and 3. That gives Count 2,
        // CompletedCount 1, 50 percent and Average (5 + 3) / 2 = 4.0.
        Assert.Equal(("Autoevaluación", 2, 1, 50m, 4.0), (card.Title, card.Count, card.CompletedCount, card.PercentageCompleted, card.Average));
        Assert.Equal([5m, 3m], card.Questions.Select(q => q.Value));
    }

    [Fact]
    public async Task Comments_AreThoseOfTheRowsAboutThePerson()
    {
        var scenario = await api.CreateEvaluationWithSurveyAsync("Job 36", "u-100", "u-101");
        await api.SubmitAsync(scenario, scenario.Rows[0], "Excelente", 5, 5);
        await api.SubmitAsync(scenario, scenario.Rows[1], "Sobre otra persona", 1, 1);
        // Rows[1] is u-101's self-evaluation, so its comment is not about u-100 and is left out.
        var comment = Assert.Single(await api.GetAsync<List<CommentDTO>>($"/EvaluationReport/comments/{scenario.Id}/u-100"));
        Assert.Equal(("Excelente", "Autoevaluación"), (comment.Comment, comment.EvaluationCategory));
    }

    [Fact]
    public async Task WeatherForecast_GivesFiveForecastsWithoutAToken()
    {
        // Anonymous sends no Authorization header, and the forecast route still answers.
        var forecasts = await api.Anonymous().GetFromJsonAsync<List<WeatherForecast>>("/WeatherForecast");
        Assert.Equal(5, forecasts!.Count);
    }

    [Fact]
    public async Task Swagger_DescribesTheRoutesAndTheBearerScheme()
    {
        var document = await api.Client().GetStringAsync("/swagger/v1/swagger.json");
        Assert.Contains("\"/Evaluation/add-participants\"", document);
        // The document lists this route and a "Bearer" security entry.
        Assert.Contains("\"Bearer\"", document);
    }

    [Fact]
    public async Task Requests_WithoutAValidTokenAreRefused()
    {
        // The key is long enough for HS256 signing, so a token is issued and the 401 comes from
        // the program rejecting its signature. The second request carries no token at all.
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Client(key: "another-key-that-is-long-enough-for-hs256").GetAsync("/Catalogs/Areas")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Anonymous().GetAsync("/Evaluation/GetAll")).StatusCode);
    }

    [Fact]
    public async Task CreateEvaluation_WithoutItsNameIsABadRequest()
    {
        var response = await api.Client().PostAsJsonAsync("/Evaluation", new { description = "Job 39", evaluationTypeId = 1, relationLoadId = 1, duration = "1 hora" });
        // The body has a description but no name, and the request is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The GetAll check confirms that nothing was stored.
        Assert.DoesNotContain(await api.GetAsync<List<AdminEvaluationsDTO>>("/Evaluation/GetAll"), e => e.Description == "Job 39");
    }
}
