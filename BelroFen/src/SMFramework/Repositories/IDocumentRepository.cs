/*
 * Repository contract for Document, adding nothing to IRepository<Document>.
 */
using BelroFen.Models;

namespace SMFramework.Repositories
{
    public interface IDocumentRepository : IRepository<Document>
    {

	}
}
