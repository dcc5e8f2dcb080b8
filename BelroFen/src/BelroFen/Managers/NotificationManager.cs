/*
 * Fetches notifications from the REST API and caches them in the local SQLite table. It serves
 * them back from that table when offline, and reports read and acknowledge actions to the server.
 * The constructor resolves the database from the bootstrapper container, so the container must be
 * built before construction. It also builds the Refit client from the stored server settings and
 * overwrites the static notificationDaysAgo shared by every instance. Online reads and update
 * pulls both upsert what they receive by Identificador, so the offline path returns whatever was
 * last cached. Most public calls log failures and return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using BelroFen.Helpers;
using BelroFen.Models;
using BelroFen.Resources;
using Refit;
using Xamarin.Forms;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using BelroFen.Platform;
using BelroFen.ViewModels;
using System.Linq;
using SMFramework.Database;
using Autofac;
using SMFramework.Bootstrapping;
using SMFramework.Repositories;

namespace BelroFen.Managers
{
	public class NotificationManager
	{
        //Vriables de acceso a la API
        private IAppSettings _iAppSettings;
        private INotificationApi _iNotificationApi;

        private INotificationRepository _iNotificationRepository;
		/// <summary>
		/// Static default of 2, replaced by the configured NumDaysLastNotifications whenever an
		/// instance is constructed.
		/// </summary>
		public static int notificationDaysAgo = 2;

        public NotificationManager()
		{
            _iAppSettings = new AppSettings();
            notificationDaysAgo = _iAppSettings.NumDaysLastNotifications;
            // The client is created once here from server, port and path, so settings changed
            // afterwards do not reach this instance.
            _iNotificationApi = RestService.For<INotificationApi>(ApiHelper.GetUrlApi(_iAppSettings.Server, _iAppSettings.Port, _iAppSettings.ApiPath));

			var database = SMFramework.Bootstrapping.Bootstrapper.Container.Resolve<ISQLiteDatabase>();
			_iNotificationRepository = new NotificationRepository(database);

        }

		/// <summary>
		/// Online, dates go to the API as yyyy-MM-dd'T'HH:mm:ss with no offset, and the page is
		/// cached locally and returned as received. Offline, the same date range and paging are
		/// applied to the cached rows, and _nextRegister is echoed back unchanged, so the caller
		/// must advance it. Any exception returns null.
		/// </summary>
		public async System.Threading.Tasks.Task<PagedNotification> GetNotifications(DateTime startDate, DateTime endDate, int _numReg, int _nextRegister, bool offlineMode)
		{
			try
			{
				if(!offlineMode){
				PagedNotification _pagedNotification = await _iNotificationApi.GetNotifications(startDate.ToString("yyyy-MM-dd") + "T" + startDate.ToString("HH:mm:ss"), endDate.ToString("yyyy-MM-dd") + "T" + endDate.ToString("HH:mm:ss"), _numReg, _nextRegister, ApiHelper.GetTokenBearer());

				// Awaited before returning so a later offline call sees this page. Save failures
				// are swallowed inside SaveNotificationsDB and never reach this catch.
				await SaveNotificationsDB(_pagedNotification.notifications);

				return _pagedNotification;
                }else{
					List < Notification > _notifiactions = await GetFromDatabase(startDate, endDate, _numReg, _nextRegister);

					return new PagedNotification
					{
						notifications = _notifiactions,
						nextRegister = _nextRegister
					};
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
				return null;
			}
		}

        /// <summary>
        /// Counts every cached notification row, regardless of date.
        /// </summary>
        internal int Count
        {
            get
            {
				return _iNotificationRepository.ExecuteScalar<int>("SELECT COUNT(*) FROM Notification", 1);

            }
        }

        internal int GetSize()
        {
            int size=0;
            try
            {
				// Fixed estimate of 220 per cached row, for example 50 rows give 11000; a failing
				// count yields 0.
				size = 220 * Count;
            }
            catch (Exception)
            {
                size = 0;
            }
            return size;
        }

        public void DeleteNotifications()
        {
            try
            {
				// Clears the whole cached table; only the local repository is touched here.
				_iNotificationRepository.DeleteRecords();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
        }

        /// <summary>
        /// Upserts each notification by Identificador: an existing row is updated, otherwise a new
        /// one is inserted. Each item costs one lookup plus one write. An exception, including one
        /// from a null list, ends the loop silently, so items saved before it stay saved and the
        /// rest are skipped.
        /// </summary>
        private async System.Threading.Tasks.Task SaveNotificationsDB(List<Notification> list)
        {
            try
            {
                foreach (var notif in list)
                {
					if (await _iNotificationRepository.FirstOrDefaultAsync(s => s.Identificador.Equals(notif.Identificador)) != null)
					{
                        await _iNotificationRepository.UpdateAsync(notif);
                    }
                    else
					{
                        await _iNotificationRepository.InsertAsync(notif);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async System.Threading.Tasks.Task<List<Notification>> GetFromDatabase(DateTime startDate, DateTime endDate, int _numReg, int _nextRegister)
        {
            try
            {
				// BETWEEN includes both endpoints, and rows come newest first, so paging walks
				// back in time.
				var notificationList = await _iNotificationRepository.Query("SELECT * FROM Notification WHERE FechaDateTime BETWEEN ? AND ? ORDER BY FechaDateTime DESC", startDate, endDate);

                if (notificationList != null && notificationList.Count > 0)
                {
                    // Skip comes before Take. With 30 matches, _nextRegister 10 and _numReg 10,
                    // this returns the 11th to 20th newest.
                    notificationList = notificationList.Skip(_nextRegister).Take(_numReg).ToList() ;
                }

                return notificationList;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        public async System.Threading.Tasks.Task<List<Notification>> GetNotificationUpdates(DateTime lastSyncDate)
        {
            try
            {
                // Uses the same timestamp format as GetNotifications. The result is cached before
                // being returned, and any failure returns null.
                var list = await _iNotificationApi.GetUpdatedNotifications(lastSyncDate.ToString("yyyy-MM-dd") + "T" + lastSyncDate.ToString("HH:mm:ss"), ApiHelper.GetTokenBearer());

                await SaveNotificationsDB(list);

                return list;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                return null;
            }
        }

        /// <summary>
        /// Tells the server the notification was read. Only a successful response on a notification
        /// whose status is below LEIDO upgrades it to LEIDO locally, updates its icon and raises
        /// RefreshNotif with the notification as sender. An already-read notification or a failed
        /// response leaves the status alone, and SetStatus describes it as it stands. Returns null
        /// if the server call throws.
        /// </summary>
        public async System.Threading.Tasks.Task<NotificationStatus> VerifyReadNotification(Notification _notification, EventHandler RefreshNotif)
        {
            NotificationStatus _notifStatus = null;
            try
            {
                bool setStatus = false;
                var response = await _iNotificationApi.PutVerifyRead(_notification.Identificador.ToString(), ApiHelper.GetTokenBearer());
                if (response.IsSuccessStatusCode)
                {
                    if (_notification.Status < (int)NotificationType.LEIDO)
                    {
                        _notifStatus = new NotificationStatus();
                        _notifStatus.Status = AppResources.NotifStatusRead;
                        _notifStatus.TextRecognizeButton = AppResources.Recognize;
                        _notifStatus.ImageRecognizeButton = "ic_reconocer_white_24dp";
                        _notification.Status = (int)NotificationType.LEIDO;
                        _notification.image = NotificationsVM.GetStatusIcon(_notification.Status);
                        // RefreshNotif must be non-null. A null handler throws into the catch,
                        // which logs it, and the status built above is still returned.
                        RefreshNotif(_notification, null);
                    }
                    else
                    {
                        setStatus = true;
                    }
                }
                else
                {
                    setStatus = true;
                }

                if(setStatus)
                {
                    _notifStatus = SetStatus(_notification);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
            return _notifStatus;
        }

        /// <summary>
        /// Acknowledges the notification on the server. On success the notification moves to
        /// RECONOCIDO with its new icon, and RefreshNotif is raised. On a non-success response an
        /// error message is shown and null is returned, as also happens when the call throws.
        /// </summary>
        public async System.Threading.Tasks.Task<NotificationStatus> RecognizeNotification(Notification _notification, EventHandler RefreshNotif)
        {
            NotificationStatus _notifStatus = null;
            try
            {
                var response = await _iNotificationApi.Acknowledge(_notification.Identificador.ToString(), ApiHelper.GetTokenBearer());
                if (response.IsSuccessStatusCode) 
                {
                    _notifStatus = new NotificationStatus();
                    _notifStatus.Status = AppResources.NotifStatusRecognize;
                    _notifStatus.ImageRecognizeButton = "ic_reconocido_white_24dp";
                    _notifStatus.TextRecognizeButton = AppResources.RecognizedNotification;
                    _notification.Status = (int)NotificationType.RECONOCIDO;
                    _notification.image = NotificationsVM.GetStatusIcon(_notification.Status);
                    RefreshNotif(_notification, null);
                }
                else{
                    MessageHelper.ShowErrorMessage(AppResources.ErrorRecognizingNotification, 1000);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
            }
            return _notifStatus;
        }

        /// <summary>
        /// Maps a stored status code to its label and to the recognize-button text and icon.
        /// ENVIADO, ENTREGADO and LEIDO all offer the recognize action, while RECONOCIDO shows the
        /// recognized icon and text. Any other code gets the Undefined label and leaves the button
        /// text and image unset.
        /// </summary>
        public static NotificationStatus SetStatus(Notification _notification)
        {
            NotificationStatus _notifStatus = new NotificationStatus();
            string _status = AppResources.Undefined;
            switch (_notification.Status)
            {
                case (int)NotificationType.ENVIADO:
                    _status = AppResources.NotifStatusSent;
                    _notifStatus.TextRecognizeButton = AppResources.Recognize;
                    _notifStatus.ImageRecognizeButton = "ic_reconocer_white_24dp";
                    break;
                case (int)NotificationType.ENTREGADO:
                    _status = AppResources.NotifStatusDelivered;
                    _notifStatus.TextRecognizeButton = AppResources.Recognize;
                    _notifStatus.ImageRecognizeButton = "ic_reconocer_white_24dp";
                    break;
                case (int)NotificationType.LEIDO:
                    _status = AppResources.NotifStatusRead;
                    _notifStatus.TextRecognizeButton = AppResources.Recognize;
                    _notifStatus.ImageRecognizeButton = "ic_reconocer_white_24dp";
                    break;
                case (int)NotificationType.RECONOCIDO:
                    _status = AppResources.NotifStatusRecognize;
                    _notifStatus.ImageRecognizeButton = "ic_reconocido_white_24dp";
                    _notifStatus.TextRecognizeButton = AppResources.RecognizedNotification;
                    break;
            }
            _notifStatus.Status = _status;
            return _notifStatus;
        }
    }
}
