namespace BelroFen.Models
{
    /// <summary>
    /// Notification status as the server numbers it in Notification.Status; keep the values fixed.
    /// </summary>
    public enum NotificationType
    {
        ENVIADO = 0,
        ENTREGADO = 1,
        LEIDO = 2,
        RECONOCIDO = 3
    }
}
