/*
 * Carries the request id for the error page and reports whether there is one to show.
 */
namespace Point.MVC6.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
