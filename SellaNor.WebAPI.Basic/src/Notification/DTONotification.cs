/*
 * Holds one notification: a Guid id, an ack flag, a date, a description, an error code, a text
 * severity and integer status and send-type codes.
 */
using System;

namespace SellaNor.WebAPI.Basic.DTOs.Notification
{
    public class DTONotification
    {
        public Guid Identificador { get; set; }
        public bool Ack { get; set; }
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        public int CodigoError { get; set; }
        public string Severidad { get; set; }
        public int Status { get; set; }
        public int TipoEnvio { get; set; }
        public string Destinatario { get; set; }
    }
}
