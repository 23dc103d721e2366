// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// WebClient and HttpWebRequest with a time-out.
using System;
using System.Net;

namespace Jaldenex
{
    /// <summary>A WebClient whose requests time out after the given number of seconds.</summary>
    public class WebClientEx : WebClient
    {
        readonly int timeoutSeconds;

        public WebClientEx(int timeoutSeconds)
        {
            this.timeoutSeconds = timeoutSeconds;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
                request.Timeout = timeoutSeconds * 1000;
            return request;
        }
    }
}

namespace Jaldenex.WPF
{
    public static class WebRequestEx
    {
        /// <summary>Creates an HTTP request with the given method (GET when null) and time-out in milliseconds.</summary>
        public static HttpWebRequest Create(string url, string method, int timeoutMilliseconds)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method ?? "GET";
            request.Timeout = timeoutMilliseconds;
            request.ReadWriteTimeout = timeoutMilliseconds;
            return request;
        }
    }
}
