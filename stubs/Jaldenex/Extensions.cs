// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// extension methods for strings, sequences, observable collections, dates, numbers, GUIDs and exceptions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Jaldenex
{
    public static class StringExtensions
    {
        /// <summary>True when the string is null, empty or only white space.</summary>
        public static bool IsVoid(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>True when the string has some text other than white space.</summary>
        public static bool NotVoid(this string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>Splits on any of the separators and drops the empty pieces.</summary>
        public static string[] Split(this string text, params string[] separators)
        {
            return text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Reads a GUID written by GuidExtensions.ToShortString (22 URL-safe Base64 characters) or in any standard GUID format.</summary>
        public static Guid ParseGuid(this string text)
        {
            if (text.Length == 22)
            {
                var base64 = text.Replace('-', '+').Replace('_', '/') + "==";
                return new Guid(Convert.FromBase64String(base64));
            }
            return Guid.Parse(text);
        }
    }

    public static class GuidExtensions
    {
        /// <summary>The GUID's 16 bytes as 22 URL-safe Base64 characters ('-' and '_' for '+' and '/', no padding).</summary>
        public static string ToShortString(this Guid guid)
        {
            return Convert.ToBase64String(guid.ToByteArray()).Substring(0, 22).Replace('+', '-').Replace('/', '_');
        }
    }

    public static class IEnumerableExtensions
    {
        static readonly Random random = new Random();

        /// <summary>Index of the first item that matches, or -1.</summary>
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (var item in items)
            {
                if (predicate(item))
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>One item chosen at random, or the default value when there are none.</summary>
        public static T PickRandom<T>(this IEnumerable<T> items)
        {
            var list = items as IList<T> ?? items.ToList();
            if (list.Count == 0)
                return default(T);
            lock (random)
                return list[random.Next(list.Count)];
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }

    public static class ObservableCollectionExtensions
    {
        /// <summary>Adds the items one by one, so each raises its own change notification.</summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                collection.Add(item);
        }

        /// <summary>Removes the items one by one, so each raises its own change notification.</summary>
        public static void RemoveRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                collection.Remove(item);
        }

        /// <summary>Orders the collection in place by the key (stable), moving items rather than replacing them.</summary>
        public static void Sort<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> keySelector)
        {
            var sorted = collection.OrderBy(keySelector).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int current = collection.IndexOf(sorted[i]);
                if (current != i)
                    collection.Move(current, i);
            }
        }
    }

    public static class DateTimeExtensions
    {
        /// <summary>The same day at midnight.</summary>
        public static DateTime ClearTime(this DateTime dateTime)
        {
            return dateTime.Date;
        }

        /// <summary>Text safe in a file name that sorts in time order: yyyy-MM-dd_HH-mm-ss-fff.</summary>
        public static string ToFileName(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd_HH-mm-ss-fff", CultureInfo.InvariantCulture);
        }

        /// <summary>The local time in the current culture: the date alone when dateOnly, otherwise date and time.</summary>
        public static string ToNormalDateTimeString(this DateTime dateTime, bool dateOnly)
        {
            var local = dateTime.Kind == DateTimeKind.Utc ? dateTime.ToLocalTime() : dateTime;
            return local.ToString(dateOnly ? "d" : "g", CultureInfo.CurrentCulture);
        }
    }

    public static class IntegerExtensions
    {
        /// <summary>The number with the current culture's group separators, e.g. 12,345.</summary>
        public static string FormatNumber(this int number)
        {
            return number.ToString("N0", CultureInfo.CurrentCulture);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>Type, message and stack trace of the exception and of every inner exception.</summary>
        public static string ToDetailedString(this Exception exception)
        {
            return exception == null ? string.Empty : exception.ToString();
        }
    }
}

namespace Jaldenex.WPF.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>The value stored under the key, or the default value when the key is missing or null.</summary>
        public static TValue TryGetValueExact<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            if (key == null || !dictionary.TryGetValue(key, out value))
                return default(TValue);
            return value;
        }
    }
}
