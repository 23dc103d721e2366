namespace Ixrelio.Common
{
    /// <summary>
    /// Separators used in saved values.
    /// </summary>
    public static class IxrelioConst
    {
        /// <summary>
        /// Separates numbers in a list, e.g. the points of a drawn mouse path "x,y,x,y", and the
        /// IDs of a Connections string.
        /// </summary>
        public const string Coma = ",";

        /// <summary>
        /// Separates the variants of a question or an answer text: "hi/hello".
        /// </summary>
        public static readonly char[] SlashSplit = { '/' };
    }
}
