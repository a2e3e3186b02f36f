/*
 * Defines the id-and-label pair returned by every catalog endpoint except evaluation types.
 */
namespace Evaluaciones.Models.Catalogs;
public class BasicCatalog
{ 
    public int Id { get; set; }
    public string Label { get; set; } = default!;
}
