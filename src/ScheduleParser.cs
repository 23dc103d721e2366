/*
 * Turns a free-form schedule phrase into an absolute `ResultDate`, measured against the
 * replaceable `Clock`. It relies on static word tables that must be assigned before any parse.
 * `ParseParameters` rewrites the lower-cased text step by step: relative-day words become "+N",
 * morning and evening words become a `DayPart`, and number words become digits. It then tries a
 * fixed sequence of shapes, returning at the first that fits: a lone unit, a counted offset, a
 * "+days hours" form, a weekday, a month, a bare hour, a clock time, and finally `DateTime.Parse`.
 * `AdjustForDayPart` turns ambiguous small hours into afternoon ones. The constructor and `Parse`
 * swallow every exception, so a failed parse leaves whatever `ResultDate` held when it stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixrelio.Common.Enums;
using Jaldenex;
using Ixrelio.Common.Model;
using Newtonsoft.Json;

/// <summary>
/// Only members marked with `JsonProperty` are serialized, as "D" and "A", so `Handle` stays out of
/// JSON.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ScheduleParser {
  private DateTime resultDate;
  private List<CommandAction> actions;
  private IntPtr handle;
  public ScheduleParser() {
  }

  /// <summary>
  /// Parse failures are swallowed here, so `ResultDate` keeps the last value assigned before the
  /// exception, or `default(DateTime)` if none was.
  /// </summary>
  public ScheduleParser(string[] parameters, List<CommandAction> actions) {
    Actions = actions;
    try {
      ParseParameters(parameters);
    } catch { }
  }

  /// <summary>
  /// `Obvious` means no day-part cue was seen, which lets `AdjustForDayPart` move early hours into
  /// the afternoon. `None` marks an explicit 24-hour time and disables adjustment.
  /// </summary>
  private enum DayPart {
    Obvious = 0,
    Morning = 1,
    Evening = 2,
    None = 3
  }

  private void ParseParameters(string[] parameters) {
    // `parameters[0]` must be an integer event type and `parameters[1]` the phrase. Fewer than two
    // entries or blank text leaves `ResultDate` untouched.
    if (parameters.Length < 2 || string.IsNullOrWhiteSpace(parameters[1])) {
      return;
    }
    DayPart dayPart = DayPart.Obvious;
    DateTime now = Clock();
    ScheduleEventType eventType = (ScheduleEventType) Convert.ToInt32(parameters[0]);
    var text = parameters[1].ToLower();
    // An exact match with the first relative-day group yields the current moment, time included,
    // and skips all other processing.
    if (RelativeDayWords[0].Any(z => text.Equals(z))) {
      ResultDate = now;
      return;
    }
    // Every word of the group is replaced, not only the matched prefix, so a group-1 word followed
    // by "9" becomes "+1 9". Switching to `SchedulableCommand` lets time-of-day words be converted
    // later.
    if (RelativeDayWords[1].Any(z => text.StartsWith(z))) {
      eventType = ScheduleEventType.SchedulableCommand;
      foreach (var word in RelativeDayWords[1]) {
        text = text.Replace(word, "+1");
      }
    }
    if (RelativeDayWords[2].Any(z => text.StartsWith(z))) {
      eventType = ScheduleEventType.SchedulableCommand;
      foreach (var word in RelativeDayWords[2]) {
        text = text.Replace(word, "+2");
      }
    }
    // A special word followed by a space routes short relative phrases into the now-relative
    // branch further down.
    if (SpecialWords.Any(z => text.StartsWith(z + " "))) {
      eventType = ScheduleEventType.ScheduledCommand;
    }
    // Day-part words are removed from the text and only remembered in `dayPart`. If both kinds
    // appear, `Evening` wins because it is checked second.
    if (MorningWords.Any(z => text.Contains(z))) {
      dayPart = DayPart.Morning;
      foreach (var word in MorningWords) {
        text = text.Replace(word, "");
      }
    }
    if (EveningWords.Any(z => text.Contains(z))) {
      dayPart = DayPart.Evening;
      foreach (var word in EveningWords) {
        text = text.Replace(word, "");
      }
    }
    foreach (var word in HalfHourWords) {
      text = text.Replace(word, "30");
    }
    // A word is stripped at the start or between spaces but not at the very end. Stripping at the
    // start leaves a leading space that the `Trim` below removes.
    foreach (var word in FillerWords.Union(SpecialWords)) {
      if (text.StartsWith(word + " ")) {
        text = text.Substring(word.Length);
      }

      text = text.Replace(" " + word + " ", " ");
    }

    // Two passes are enough to collapse any run of up to four spaces into one.
    text = text.Replace("  ", " ").Replace("  ", " ").Trim();
    // Long-offset words with an hour unit mean 90 minutes, and with a minute unit 90 seconds.
    // Short-offset words give 30 of each. Long offsets are tested first.
    if (LongOffsetWords.Any(text.StartsWith)) {
      if (UnitWords[2].Any(text.Contains)) {
        ResultDate = now.AddMinutes(90);
        return;
      }

      if (UnitWords[1].Any(text.Contains)) {
        ResultDate = now.AddSeconds(90);
        return;
      }
    }
    if (ShortOffsetWords.Any(text.StartsWith)) {
      if (UnitWords[2].Any(text.Contains)) {
        ResultDate = now.AddMinutes(30);
        return;
      }

      if (UnitWords[1].Any(text.Contains)) {
        ResultDate = now.AddSeconds(30);
        return;
      }
    }
    string[] tokens = text.Split(new[] { "+", " ", ":" });
    // A whole-token match of the ordinal word at index i is replaced by (i+2)*10, so index 0 gives
    // "20" and index 3 gives "50". `Replace` then acts on every occurrence in the text.
    for (int i = 0; i < OrdinalWords.Length; i++) {
      if (tokens.Any(word => word.Equals(OrdinalWords[i]))) {
        text = text.Replace(OrdinalWords[i], ((i + 2) * 10).ToString());
      }
    }
    for (int i = 0; i < NumberWords.Length; i++) {
      if (tokens.Any(word => word.Equals(NumberWords[i]))) {
        // Replacing "0 " plus the word first merges a tens value with a following digit: "20"
        // followed by the word at index 3 becomes "23" rather than "20 3".
        text = text.Replace("0 " + NumberWords[i], i.ToString());
        text = text.Replace(NumberWords[i], i.ToString());
      }
    }
    tokens = text.Split(new[] { "+", " ", ":" });
    // A single remaining unit token means one such unit from now.
    if (TryApplyNamedUnit(tokens)) {
      return;
    }
    // `&&` binds tighter than `||`, so a leading zero counts only with no day-part cue, while " 0"
    // anywhere always marks a 24-hour time.
    if (dayPart == DayPart.Obvious && text.StartsWith("0") || text.Contains(" 0")) {
      dayPart = DayPart.None;
    }
    tokens = text.Split(new[] { " " });
    // Unit groups are indexed as `TryApplyNamedUnit` uses them: 0 seconds, 1 minutes, 2 hours, 3
    // days, 4 weeks, 5 months, 6 years. Matching is by prefix on space-separated tokens.
    var hasSeconds = tokens.Any(z => UnitWords[0].Any(z.StartsWith));
    var hasMinutes = tokens.Any(z => UnitWords[1].Any(z.StartsWith));
    var hasHours = tokens.Any(z => UnitWords[2].Any(z.StartsWith));
    var hasDays = tokens.Any(z => UnitWords[3].Any(z.StartsWith));
    var hasWeeks = tokens.Any(z => UnitWords[4].Any(z.StartsWith));
    tokens = text.Split(new[] { "+", " ", ":" });
    foreach (var word in tokens) {
      int num;
      if (!int.TryParse(word, out num)) {
        // Time-of-day words become fixed clock times only for `SchedulableCommand` or day/week
        // phrases. A text starting with a month or weekday prefix skips the fuzzy number matching
        // below for that token.
        if (eventType == ScheduleEventType.SchedulableCommand || hasDays || hasWeeks) {
          if (TimeOfDayWords[0].Any(word.Equals)) {
            text = text.Replace(word, "00:00");
            dayPart = DayPart.None;
          }

          if (TimeOfDayWords[1].Any(word.Equals)) {
            text = text.Replace(word, "07:00");
            dayPart = DayPart.None;
          }

          if (TimeOfDayWords[2].Any(word.Equals)) {
            text = text.Replace(word, "13:00");
            dayPart = DayPart.None;
          }

          if (TimeOfDayWords[3].Any(word.Equals)) {
            text = text.Replace(word, "12:00");
            dayPart = DayPart.None;
          }

          if (TimeOfDayWords[4].Any(word.Equals)) {
            text = text.Replace(word, "18:00");
            dayPart = DayPart.None;
          }

          if (TimeOfDayWords[5].Any(word.Equals)) {
            text = text.Replace(word, "21:00");
            dayPart = DayPart.None;
          }

          if (MonthNames.Any(z => text.IndexOf(z.Substring(0, 3), StringComparison.OrdinalIgnoreCase) == 0)) {
            continue;
          }

          if (WeekdayNames.Any(z => text.IndexOf(z.Substring(0, 3), StringComparison.OrdinalIgnoreCase) == 0)) {
            continue;
          }
        }

        for (int i = 0; i < NumberWords.Length; i++) {
          // This is a fuzzy fallback: a non-numeric token sharing its first two letters with a
          // number word, and not starting with a unit word, becomes that word's index. Once the
          // token is replaced, later indices find nothing, so the first matching index wins.
          if (word.Take(2).SequenceEqual(NumberWords[i].Take(2))) {
            if (!UnitWords.Any(k => k.Any(word.StartsWith))) {
              text = text.Replace("0 " + word, i.ToString());
              text = text.Replace(word, i.ToString());
            }
          }
        }
      }
    }

    tokens = text.Split(new[] { " " });
    // With an hour word H and a minute word M, "2 H 15 M" turns into "2:15 M" and then "2:15".
    if (hasHours && hasMinutes) {
      foreach (var word in tokens) {
        if (UnitWords[2].Any(word.StartsWith)) {
          text = text.Replace(" " + word + " ", ":").Trim();
        }
        if (UnitWords[1].Any(word.StartsWith)) {
          text = text.Replace(word, "").Trim();
        }
      }
    } else if (hasMinutes && hasSeconds) {
      foreach (var word in tokens) {
        if (UnitWords[0].Any(word.StartsWith)) {
          text = text.Replace(word, "").Trim();
        }
        if (UnitWords[0].Union(UnitWords[1]).Any(word.StartsWith)) {
          text = text.Replace(word, ":").Trim();
        }
      }

      text = "0:" + text;
    } else if (hasHours && eventType != ScheduleEventType.ScheduledCommand) {
      foreach (var word in tokens) {
        if (UnitWords[2].Any(word.StartsWith)) {
          text = text.Replace(word, "").Trim();
        }
      }
    }

    // A leading count is kept and the unit token is skipped, so "3 D 10" becomes "+3 10" and "2 W"
    // becomes "+14". Without a count, "+1" or "+7" replaces the first token. When both days and
    // weeks appear, the week rewrite overwrites the day one.
    if (hasDays || hasWeeks) {
      tokens = text.Split(new[] { " " });
      int count;
      var hasCount = int.TryParse(tokens[0], out count);
      if (hasDays) {
        if (hasCount) {
          text = "+" + count + (tokens.Length > 2 ? " " + tokens.Skip(2).Aggregate((a, g) => a + " " + g) : "");
        } else {
          text = "+1 " + tokens.Skip(1).Aggregate((a, g) => a + " " + g);
        }
      }
      if (hasWeeks) {
        if (hasCount) {
          text = "+" + 7 * count + (tokens.Length > 2 ? " " + tokens.Skip(2).Aggregate((a, g) => a + " " + g) : "");
        } else {
          text = "+7 " + tokens.Skip(1).Aggregate((a, g) => a + " " + g);
        }
      }
    }

    tokens = text.Split(new[] { " " });
    int parsed;
    TimeSpan span;
    DateTime date;
    // Handles offsets from now: a bare integer means minutes, two tokens mean a counted unit, and
    // a dot triggers `TimeSpan` syntax such as "1.02:00", which is one day and two hours. Any
    // other text is read as hours, minutes and optional seconds. A missing `tokens[1]` throws, and
    // the caller swallows it.
    if (eventType == ScheduleEventType.ScheduledCommand && (!hasDays && !hasWeeks || (tokens.Length < 3 && int.TryParse(tokens[0], out parsed)))) {
      if (!text.StartsWith("+")) {
        if (int.TryParse(text, out var minutes)) {
          ResultDate = now.AddMinutes(minutes);
          return;
        }

        tokens = text.Split(new[] { " ", ":", "." });
        if (TryApplyCountedUnit(tokens)) {
          return;
        }

        if (text.Contains(".")) {
          span = TimeSpan.Parse(text);
          ResultDate = now.AddTicks(span.Ticks);
          return;
        }
        date = now.AddHours(Convert.ToInt32(tokens[0]));
        date = date.AddMinutes(Convert.ToInt32(tokens[1]));
        ResultDate = date.AddSeconds(tokens.Length > 2 ? Convert.ToInt32(tokens[2]) : 0);
        return;
      }
    }
    // Offsets count from midnight today: "+1" is tomorrow 00:00, and "+1 5" is tomorrow 05:00,
    // which an `Obvious` day part shifts to 17:00.
    if (text.StartsWith("+")) {
      var offsets = text.Split(new[] { "+", " ", ":" });
      if (offsets.Length == 1) {
        date = now.ClearTime();
        ResultDate = date.AddDays(Convert.ToInt32(offsets[0]));
      } else if (offsets.Length == 2) {
        date = now.ClearTime();
        date = date.AddDays(Convert.ToInt32(offsets[0]));
        ResultDate = date.AddHours(Convert.ToInt32(offsets[1]));
      } else {
        date = now.ClearTime();
        date = date.AddDays(Convert.ToInt32(offsets[0]));
        date = date.AddHours(offsets.Length > 1 && int.TryParse(offsets[1], out var offsetHours) ? offsetHours : 0);
        date = date.AddMinutes(offsets.Length > 2 && int.TryParse(offsets[2], out var offsetMinutes) ? offsetMinutes : 0);
        ResultDate = date.AddSeconds(offsets.Length > 3 && int.TryParse(offsets[3], out var offsetSeconds) ? offsetSeconds : 0);
      };
      ResultDate = AdjustForDayPart(dayPart, ResultDate);
      return;
    }
    // Weekday names match on their first four letters at the start of the text. The matched
    // position is compared with `DayOfWeek`, so the table must start at Sunday. The do-while
    // always advances at least one day, so today's weekday yields next week.
    if (WeekdayNames.Any(z => text.IndexOf(z.Substring(0, 4), StringComparison.OrdinalIgnoreCase) == 0)) {
      var parts = text.Split(new[] { " " });
      var index = WeekdayNames.IndexOf(z => parts[0].IndexOf(z.Substring(0, 4), StringComparison.OrdinalIgnoreCase) == 0);
      now = now.ClearTime();
      do {
        now = now.AddDays(1);
      } while ((int) now.DayOfWeek != index);
      if (parts.Length == 2 && int.TryParse(parts[1], out var atHour)) {
        ResultDate = now.AddHours(atHour);
        ResultDate = AdjustForDayPart(dayPart, ResultDate);
        return;
      }
      // Space-separated numbers after the weekday are joined as "h:m" so `TimeSpan.TryParse` can
      // read them. Otherwise the result is that day's midnight.
      if (parts.Skip(1).All(z => int.TryParse(z, out int k))) {
        parts[1] = parts.Skip(1).Aggregate((h, j) => h + ":" + j);
      }
      TimeSpan time;
      if (TimeSpan.TryParse(parts[1], out time)) {
        ResultDate = now.AddTicks(time.Ticks);
        ResultDate = AdjustForDayPart(dayPart, ResultDate);
        return;
      }
      ResultDate = now;
      return;
    }
    // Names shorter than four characters match on two letters, and longer ones on three, anywhere
    // in the text.
    if (MonthNames.Any(z => text.IndexOf(z.Substring(0, z.Length < 4 ? 2 : 3), StringComparison.OrdinalIgnoreCase) != -1)) {
      var parts = text.Split(new[] { " ", ":" });
      if (parts.Length == 1) {
        var month = MonthNames.IndexOf(z => parts[0].IndexOf(z.Substring(0, z.Length < 4 ? 2 : 3), StringComparison.OrdinalIgnoreCase) != -1) + 1;
        // The do-while skips the current month, so naming it gives the first day of that month
        // next year.
        do {
          now = now.AddMonths(1);
        } while (now.Month != month);
        date = now.ClearTime();
        ResultDate = date.AddDays(1 - now.Day);
        return;
      }
      if (parts.Length > 1) {
        int dayOrYear;
        string monthName;
        if (int.TryParse(parts[0], out parsed)) {
          dayOrYear = Convert.ToInt32(parts[0]);
          monthName = parts[1];
        } else {
          dayOrYear = Convert.ToInt32(parts[1]);
          monthName = parts[0];
        }
        // This lookup matches on two letters for every name. The plain while loop accepts the
        // current month.
        var monthNumber = MonthNames.IndexOf(z => monthName.IndexOf(z.Substring(0, 2), StringComparison.OrdinalIgnoreCase) != -1) + 1;
        while (now.Month != monthNumber) {
          now = now.AddMonths(1);
        }
        date = now.ClearTime();
        // Numbers up to 32 are days and numbers of 2000 or more are years. With now on 14 March,
        // "5" plus the March name gives 5 March, which is already past and therefore moves to next
        // year.
        date = date.AddDays(1 - now.Day + (dayOrYear > 32 ? 0 : dayOrYear - 1));
        date = date.AddYears(dayOrYear < 2000 ? 0 : dayOrYear - now.Year);
        date = date.AddHours(parts.Length > 2 && int.TryParse(parts[2], out var hour) ? hour : 0);
        date = date.AddMinutes(parts.Length > 3 && int.TryParse(parts[3], out var minute) ? minute : 0);
        ResultDate = date.AddSeconds(parts.Length > 4 && int.TryParse(parts[4], out var second) ? second : 0);
        if (ResultDate < Clock()) {
          date = ResultDate;
          ResultDate = date.AddYears(1);
        }
        ResultDate = AdjustForDayPart(dayPart, ResultDate);
        return;
      }
    }
    int hourOfDay;
    // A bare hour means today at that hour with minutes and seconds cleared. With now at 10:20,
    // "3" becomes 03:00, is shifted to 15:00 and stays today. A time still in the past moves to
    // tomorrow.
    if (int.TryParse(text, out hourOfDay)) {
      date = now.AddMinutes(-now.Minute);
      date = date.AddSeconds(-now.Second);
      ResultDate = date.AddHours(hourOfDay - now.Hour);
      ResultDate = AdjustForDayPart(dayPart, ResultDate);
      if (ResultDate < Clock()) {
        date = ResultDate;
        ResultDate = date.AddDays(1);
      }
      return;
    }
    tokens = text.Split(new[] { " " });
    if (tokens.Length == 2 && int.TryParse(tokens[0], out hourOfDay) && UnitWords[2].Any(z => tokens[1].StartsWith(z))) {
      date = now.AddMinutes(-now.Minute);
      date = date.AddSeconds(-now.Second);
      ResultDate = date.AddHours(hourOfDay - now.Hour);
      ResultDate = AdjustForDayPart(dayPart, ResultDate);
      if (ResultDate < Clock()) {
        date = ResultDate;
        ResultDate = date.AddDays(1);
      }
      return;
    }

    if (text.Contains(" ")) {
      // All-numeric parts become a clock time, so "7 30" becomes "7:30".
      if (tokens.All(z => int.TryParse(z, out int k))) {
        text = text.Replace(" ", ":");
      }
    }
    TimeSpan timeOfDay;
    if (TimeSpan.TryParse(text, out timeOfDay)) {
      // The time of day is reached by adding differences to now, which keeps now's date. A past
      // result is moved one day ahead.
      date = now.AddHours(timeOfDay.Hours - now.Hour);
      date = date.AddMinutes(timeOfDay.Minutes - now.Minute);
      ResultDate = date.AddSeconds(timeOfDay.Seconds - now.Second);
      ResultDate = AdjustForDayPart(dayPart, ResultDate);
      if (ResultDate < Clock()) {
        date = ResultDate;
        ResultDate = date.AddDays(1);
        return;
      }
      return;
    }

    // This is the last resort. A `FormatException` here is swallowed by the caller.
    ResultDate = DateTime.Parse(text);
  }

  /// <summary>
  /// `Obvious` keeps exact midnight and adds 12 hours to hours 0 to 7, so 05:00 becomes 17:00.
  /// `Evening` always adds 12 hours, while `Morning` and `None` pass the date through. The shifting
  /// branches read `ResultDate`, which matches because every caller passes `ResultDate`.
  /// </summary>
  DateTime AdjustForDayPart(DayPart dayPart, DateTime date) {
    switch (dayPart) {
      case DayPart.Obvious:
        if (date.Hour == 0 && date.Second == 0 && date.Minute == 0) {
          return ResultDate;
        }

        if (ResultDate.Hour >= 0 && ResultDate.Hour <= 7) {
          return ResultDate.AddHours(12);
        }

        break;
      case DayPart.Evening:
        return ResultDate.AddHours(12);
    }

    return date;
  }

  /// <summary>
  /// Only a single token qualifies. Groups are tested in index order, so a token matching several
  /// groups takes the earliest one.
  /// </summary>
  public bool TryApplyNamedUnit(string[] tokens) {
    if (tokens.Length == 1) {
      if (UnitWords[0].Any(tokens[0].StartsWith)) {
        ResultDate = Clock().AddSeconds(1);
        return true;
      }
      if (UnitWords[1].Any(tokens[0].StartsWith)) {
        ResultDate = Clock().AddMinutes(1);
        return true;
      }
      if (UnitWords[2].Any(tokens[0].StartsWith)) {
        ResultDate = Clock().AddHours(1);
        return true;
      }
      if (UnitWords[3].Any(tokens[0].StartsWith)) {
        ResultDate = Clock().AddDays(1);
        return true;
      }
      if (UnitWords[4].Any(tokens[0].StartsWith)) {
        ResultDate = Clock().AddDays(7);
        return true;
      }
      if (UnitWords[5].Any(tokens[0].StartsWith)) {
        ResultDate = Clock().AddMonths(1);
        return true;
      }
      if (UnitWords[6].Any(tokens[0].StartsWith)) {
        ResultDate = Clock().AddYears(1);
        return true;
      }
    }
    return false;
  }
  /// <summary>
  /// Requires exactly an integer count followed by a non-integer unit token, for example "3" plus a
  /// day word giving three days from `Clock()`.
  /// </summary>
  private bool TryApplyCountedUnit(string[] tokens) {
    if (tokens.Length == 2 && int.TryParse(tokens[0], out int count) && !int.TryParse(tokens[1], out _)) {
      if (UnitWords[0].Any(tokens[1].StartsWith)) {
        ResultDate = Clock().AddSeconds(count);
        return true;
      }
      if (UnitWords[1].Any(tokens[1].StartsWith)) {
        ResultDate = Clock().AddMinutes(count);
        return true;
      }
      if (UnitWords[2].Any(tokens[1].StartsWith)) {
        ResultDate = Clock().AddHours(count);
        return true;
      }
      if (UnitWords[3].Any(tokens[1].StartsWith)) {
        ResultDate = Clock().AddDays(count);
        return true;
      }
      if (UnitWords[4].Any(z => tokens[1].StartsWith(z))) {
        ResultDate = Clock().AddDays(count * 7);
        return true;
      }
      if (UnitWords[5].Any(tokens[1].StartsWith)) {
        ResultDate = Clock().AddMonths(count);
        return true;
      }
      if (UnitWords[6].Any(tokens[1].StartsWith)) {
        ResultDate = Clock().AddYears(count);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Parses with event type 0 and swallows any exception, like the constructor does.
  /// </summary>
  public void Parse(string text) {
    try {
      ParseParameters(new[] { "0", text });
    } catch { }
  }
  [JsonProperty("D")]
  public DateTime ResultDate {
    get { return resultDate; }
    set { resultDate = value; }
  }
  [JsonProperty("A")]
  public List<CommandAction> Actions {
    get { return actions; }
    set { actions = value; }
  }
  public IntPtr Handle {
    get { return handle; }
    set { handle = value; }
  }

  /// <summary>
  /// Every notion of "now" comes from this delegate. `ParseParameters` reads it once into `now`,
  /// but its past-time checks call it again.
  /// </summary>
  public static Func<DateTime> Clock { get; set; } = () => DateTime.Now;
  /// <summary>
  /// The word tables are static and shared by all instances, so they must be set before parsing.
  /// `TimeOfDayWords` has six groups mapped to 00:00, 07:00, 13:00, 12:00, 18:00 and 21:00.
  /// `RelativeDayWords` has three groups: now, +1 day and +2 days.
  /// </summary>
  public static string[] OrdinalWords { get; set; }
  public static string[] WeekdayNames { get; set; }
  public static string[] MonthNames { get; set; }
  public static string[] NumberWords { get; set; }
  public static string[] FillerWords { get; set; }
  public static string[] HalfHourWords { get; set; }
  public static string[] MorningWords { get; set; }
  public static string[] EveningWords { get; set; }
  public static string[] SpecialWords { get; set; }
  public static string[] ShortOffsetWords { get; set; }
  public static string[] LongOffsetWords { get; set; }
  public static string[][] TimeOfDayWords { get; set; }
  public static string[][] UnitWords { get; set; }
  public static string[][] RelativeDayWords { get; set; }
}
