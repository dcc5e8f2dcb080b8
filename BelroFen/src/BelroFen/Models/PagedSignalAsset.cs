
namespace BelroFen.Models
{
    //Con esta clase controlo tanto el total de paginas disponibles como la página actual de forma que me sirva para cargas paginadas.
    public class PagedSignalAsset : PagedSignal
    {
        /// <summary>
        /// How many records have already been skipped, used to request the next page.
        /// </summary>
        public int CurrentSkip { get; set; }
    }
}
