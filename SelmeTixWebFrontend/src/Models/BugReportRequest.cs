namespace SelmeTix.WebFrontend.Models
{
    /// <summary>
    /// A bug report sent by the user to Launcher/ReportBug.
    /// </summary>
    public class BugReportRequest
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public BugCategory Category { get; set; }
        public BugSeverity Severity { get; set; }
        public BugType Type { get; set; }
    }
}
