/*
 * Stores and reads Document records in the local SQLite database, and keeps a running total of
 * their svg lengths in app settings. SaveToDB adds to that total, DeleteRecords resets it, and
 * GetSize reads it back rather than measuring the table. Exceptions are logged and swallowed
 * throughout, so callers never see them.
 */
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Services.Settings;
using Autofac;
using SMFramework.Bootstrapping;
using SMFramework.Database;
using SMFramework.Repositories;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BelroFen.Managers
{
	public class DocumentManager
	{
		IDocumentRepository _iDocumentRepository;
		IAppSettings _appSettings = new AppSettings();

		public DocumentManager()
		{
			// Needs the Bootstrapper container to be built before any DocumentManager is created.
			var sqliteDatabase = Bootstrapper.Container.Resolve<ISQLiteDatabase>();
			_iDocumentRepository = new DocumentRepository(sqliteDatabase);
		}


	public async	Task<Document> GetDocumentAsync(string selectedHierarchyId)
		{
			try
			{
				return await _iDocumentRepository.FindAsync(selectedHierarchyId);
			}
			catch (Exception ex)
			{
				DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
				// Callers get null when the lookup throws.
				return null;
			}
		}

		public void DeleteRecords()
		{
			try
			{
				_iDocumentRepository.DeleteRecords();
				// The size total is reset only if the delete did not throw.
				_appSettings.SizeOfDocuments = 0;
			}
			catch (Exception ex)
			{
				DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
			}
		}

		internal int Count { get { return _iDocumentRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM Document", 1); } }

		internal int GetSize()
		{
			var result = 0;

			try
			{
				// Returns the stored total, not a measurement of the table.
				result = _appSettings.SizeOfDocuments;
			}
			catch (Exception)
			{

				result = 0;
			}

			return result;
		}

		public async Task SaveToDB(Document document)
		{
			try
			{
				if (document != null)
				{
					// Looks up an existing row by Id to choose between update and insert.
					var documentUpdate = await _iDocumentRepository.FirstOrDefaultAsync(s=>s.Id.Equals(document.Id));
					if (documentUpdate != null)
					{
						await _iDocumentRepository.UpdateAsync(document);
						// Adjusts the total by the length difference. Replacing a 100-character
						// svg with a 150-character one adds 50.
						_appSettings.SizeOfDocuments -= documentUpdate.svg.Length;
						_appSettings.SizeOfDocuments += document.svg.Length;
					}
					else
					{
						await _iDocumentRepository.InsertAsync(document);
						// A new record adds its svg length plus 4, so a 100-character svg adds
						// 104.
						_appSettings.SizeOfDocuments += document.svg.Length + 4;
					}
					documentUpdate = null;
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
			}
		}
	}
}
