using System;
using System.Linq;

/// <summary>
/// Fills the word lists ScheduleParser reads schedules with from the string resources of the
/// current language. A list is a comma-separated resource; a list of lists separates its groups
/// with "|". Lists already set are kept.
/// </summary>
internal static class ScheduleVocabulary
{
    public static void Apply()
    {
        ScheduleParser.OrdinalWords = ScheduleParser.OrdinalWords ?? Words("_Schedule_OrdinalWords");
        ScheduleParser.WeekdayNames = ScheduleParser.WeekdayNames ?? Words("_WeekDays");
        ScheduleParser.MonthNames = ScheduleParser.MonthNames ?? Words("_Months");
        ScheduleParser.NumberWords = ScheduleParser.NumberWords ?? Words("_Schedule_NumberWords");
        ScheduleParser.FillerWords = ScheduleParser.FillerWords ?? Words("_Schedule_FillerWords");
        ScheduleParser.HalfHourWords = ScheduleParser.HalfHourWords ?? Words("_Schedule_HalfHourWords");
        ScheduleParser.MorningWords = ScheduleParser.MorningWords ?? Words("_Schedule_MorningWords");
        ScheduleParser.EveningWords = ScheduleParser.EveningWords ?? Words("_Schedule_EveningWords");
        ScheduleParser.SpecialWords = ScheduleParser.SpecialWords ?? Words("_Schedule_SpecialWords");
        ScheduleParser.ShortOffsetWords = ScheduleParser.ShortOffsetWords ?? Words("_Schedule_ShortOffsetWords");
        ScheduleParser.LongOffsetWords = ScheduleParser.LongOffsetWords ?? Words("_Schedule_LongOffsetWords");
        ScheduleParser.TimeOfDayWords = ScheduleParser.TimeOfDayWords ?? Groups("_Schedule_TimeOfDayWords");
        ScheduleParser.UnitWords = ScheduleParser.UnitWords ?? Groups("_Schedule_UnitWords");
        ScheduleParser.RelativeDayWords = ScheduleParser.RelativeDayWords ?? Groups("_Schedule_RelativeDayWords");
    }

    /// <summary>
    /// The parser compares lower-case text, so the words are lower-cased; a missing resource (the
    /// English strings have no half-hour word) gives an empty list.
    /// </summary>
    private static string[] Words(string key)
    {
        return Split(ResourceExtensions.GetResource(key), ',');
    }

    private static string[][] Groups(string key)
    {
        return Split(ResourceExtensions.GetResource(key), '|').Select(g => Split(g, ',')).ToArray();
    }

    private static string[] Split(string text, char separator)
    {
        return (text ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.Trim().ToLower())
            .Where(w => w.Length > 0)
            .ToArray();
    }
}
