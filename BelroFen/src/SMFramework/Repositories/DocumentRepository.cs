/*
 * Repository for Document rows built on BaseRepository; both constructors pass
 * AppResources.DatabaseName, so every instance uses the same database.
 */
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Database;

namespace SMFramework.Repositories
{
	public class DocumentRepository : BaseRepository<Document>, IDocumentRepository
	{
        public DocumentRepository(ISQLiteDatabase database, string databaseName) : base(database, AppResources.DatabaseName)
        {
        }

        public DocumentRepository(ISQLiteDatabase database)
            : base(database, AppResources.DatabaseName)
        {
        }
    }
}
