using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Sends crash reports to the server's UploadDump, the same path the diagnostic captures use,
/// with the signed-in user's e-mail so the report can be answered.
/// </summary>
internal class ReportSender
{
    private UserSession session;
    private Logger logger;

    public void Initialize(UserSession session, Logger logger)
    {
        this.session = session;
        this.logger = logger;
    }

    /// <summary>
    /// Uploads the report as a text file on a pool thread; a failed upload is logged and the
    /// returned task still completes.
    /// </summary>
    public Task SendCrashLog(string report)
    {
        return Task.Run(() =>
        {
            try
            {
                RequestHelper.PostMultipart(session.Server.SiteUrl + "UploadDump", new Dictionary<string, object>
                {
                    { "reason", "Crash" },
                    { "deviceName", Environment.MachineName },
                    { "email", session.User != null ? session.Email : null },
                    { "dump", new FormFile { Stream = new MemoryStream(Encoding.UTF8.GetBytes(report ?? "")), Name = "Crash.txt", ContentType = "text/plain" } }
                });
            }
            catch (Exception e)
            {
                logger.Log(e, LogLevel.Extended);
            }
        });
    }
}
