/*
 * Holds three strings: a status, plus the text and image for a recognize button.
 */
namespace BelroFen.Models
{
    public class NotificationStatus
    {
        public string  Status { get; set; }

        public string TextRecognizeButton { get; set; }

        public string ImageRecognizeButton { get; set; }
    }
}
