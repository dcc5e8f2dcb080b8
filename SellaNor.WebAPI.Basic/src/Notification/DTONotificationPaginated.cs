/*
 * Returns one page of notifications together with an integer nextRegister value.
 */
using System.Collections.Generic;

namespace SellaNor.WebAPI.Basic.DTOs.Notification
{
    public class DTONotificationPaginated
    {
        public IList<DTONotification> notifications { get; set; }
        public int nextRegister { get; set; }
    }
}
