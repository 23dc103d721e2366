using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixrelio.Common
{
    /// <summary>
    /// Connections strings link questions and answers: the IDs of the linked items in their short
    /// form (22 characters of URL-safe base64, as Guid.ToShortString writes them), separated by
    /// IxrelioConst.Coma, e.g. "o9czyf28mE2wL57xLfR19g,XXQRhKlFgk2orum2b91qPA". Because the short
    /// forms appear as they are, a link can be tested with Connections.Contains(id.ToShortString()).
    /// </summary>
    public static class ConnectionsExtensions
    {
        /// <summary>
        /// The IDs of a Connections string, in their order. Null or blank gives an empty array;
        /// parts that are no ID (short or in a standard Guid format) are skipped.
        /// </summary>
        public static Guid[] GetGuids(this string connections)
        {
            if (string.IsNullOrWhiteSpace(connections))
                return new Guid[0];

            var result = new List<Guid>();
            foreach (var part in connections.Split(new[] { IxrelioConst.Coma }, StringSplitOptions.RemoveEmptyEntries))
            {
                Guid id;
                if (TryParseId(part.Trim(), out id))
                    result.Add(id);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The Connections string of the IDs. Null or no IDs gives an empty string.
        /// </summary>
        public static string GetString(this IEnumerable<Guid> ids)
        {
            if (ids == null)
                return string.Empty;
            return string.Join(IxrelioConst.Coma, ids.Select(ToShortId));
        }

        private static string ToShortId(Guid id)
        {
            return Convert.ToBase64String(id.ToByteArray()).Substring(0, 22).Replace('/', '_').Replace('+', '-');
        }

        private static bool TryParseId(string text, out Guid id)
        {
            if (text.Length == 22)
            {
                try
                {
                    id = new Guid(Convert.FromBase64String(text.Replace('_', '/').Replace('-', '+') + "=="));
                    return true;
                }
                catch (FormatException)
                {
                }
            }
            return Guid.TryParse(text, out id);
        }
    }
}
