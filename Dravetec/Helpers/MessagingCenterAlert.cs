/*
 * Carries the title, message, cancel text and completion callback of an alert sent through
 * MessagingCenter.
 */
using System;
namespace Dravetec.Helpers
{
    public class MessagingCenterAlert
    {
        public static void Init()
        {
            DateTime.UtcNow.ToString();
        }

        public string Title { get; set; }

        public string Message { get; set; }

        public string Cancel { get; set; }

        public Action OnCompleted { get; set; }
    }
}
