/*
 * Holds one page of notifications together with an integer marking the next register to request.
 */
using System.Collections.Generic;

namespace BelroFen.Models
{
    /// <summary>
    /// NotificationS
    /// </summary>
    public class PagedNotification
    {
        public List<Notification> notifications { get; set; }
        public int nextRegister { get; set; }
    }
}
