/*
 * Runs ReportService's summary over hand-made rows, with a fake repository in place of the
 * database, to check how the cards are grouped, named, ordered and averaged.
 */
using System.Data;
using Evaluaciones.Models.Evaluaciones.Report.Summary;
using Evaluaciones.Services;

namespace Evaluaciones.Tests;

/// <summary>ReportService's summary: cards grouped and ordered by relation category, and their names.</summary>
public class SummaryRulesTests
{
    /// <summary>Hands GetEvaluationAvg's rows to the service; the service calls nothing else.</summary>
    private sealed class SummaryRows(params EvaluationSummary[] rows) : UnsupportedRepository
    {
        /// <summary>
        /// Any command other than GetEvaluationAvg throws, so a change in what the service calls
        /// fails the test.
        /// </summary>
        public override Task<IEnumerable<T>> ExecuteStoredProcedureAsync<T>(string command, Dictionary<string, object>? parameters = null, CommandType commandType = CommandType.StoredProcedure) =>
            Task.FromResult(command == "GetEvaluationAvg" ? rows.Cast<T>() : throw new InvalidOperationException(command));
    }

    /// <summary>
    /// PorcentajeCompletado is derived from the two counts; for example, 3 of 4 gives 75. The name
    /// may be null or blank.
    /// </summary>
    private static EvaluationSummary Row(int category, string? name, string title, decimal value, int evaluators = 2, int finished = 1) => new()
    {
        EvaluationCategoryId = category, EvaluationCategory = name!, Title = title, Value = value,
        Evaluadores = evaluators, Completados = finished, PorcentajeCompletado = finished * 100m / evaluators,
    };

    [Fact]
    public async Task Cards_AreGroupedByCategory_NamedByTheKnownNamesThenTheRowsThenTheNumber()
    {
        var service = new ReportService(new SummaryRows(
            Row(6, "Mentor", "Escucha", 3),
            Row(4, "Jefe", "Escucha", 5, evaluators: 4, finished: 3),
            Row(7, " ", "Escucha", 1),
            Row(4, "Jefe", "Explica", 2, evaluators: 4, finished: 3)));

        var cards = (await service.GetEvaluationSummary(1, "u-100")).ToList();

        // Category 4's known name "Jefe Directo" wins over the row's "Jefe", and category 7's
        // blank name falls back to "Categoría 7".
        Assert.Equal(["Jefe Directo", "Mentor", "Categoría 7"], cards.Select(c => c.Title));
        // Category 4's two rows, 5 and 2, average to 3.5. Its 4 evaluators, 3 finished and 75
        // percent come from those rows.
        Assert.Equal((4, 3, 75m, 3.5), (cards[0].Count, cards[0].CompletedCount, cards[0].PercentageCompleted, cards[0].Average));
        Assert.Equal(["Escucha", "Explica"], cards[0].Questions.Select(q => q.Title));
    }
}
