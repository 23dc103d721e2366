namespace Ixrelio.Common.Enums
{
    public static class VoiceServiceExtensions
    {
        /// <summary>
        /// Name of the service as written in the log, e.g. "Google" in "Google understood the
        /// command: ...".
        /// </summary>
        public static string GetName(this VoiceService service)
        {
            return service.ToString();
        }
    }
}
