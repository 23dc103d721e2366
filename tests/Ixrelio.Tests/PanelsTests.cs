using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using NanoJson;
using Xunit;

/// <summary>
/// Panels and pages: the schedules of the reminders panel and the help page's change log.
/// </summary>
[Collection("ScheduleParser clock")]
public class PanelsTests
{
    /// <summary>
    /// The word lists ScheduleVocabulary reads from the English strings (Resources/Strings.xaml),
    /// set directly because the string resources need WPF.
    /// </summary>
    internal static void UseEnglishWords(DateTime now)
    {
        ScheduleParser.Clock = () => now;
        ScheduleParser.OrdinalWords = new[] { "twenty", "thirty", "forty", "fifty" };
        ScheduleParser.WeekdayNames = new[] { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };
        ScheduleParser.MonthNames = new[] { "january", "february", "march", "april", "may", "june", "july", "august", "september", "october", "november", "december" };
        ScheduleParser.NumberWords = "zero,one,two,three,four,five,six,seven,eight,nine,ten,eleven,twelve,thirteen,fourteen,fifteen,sixteen,seventeen,eighteen,nineteen".Split(',');
        ScheduleParser.FillerWords = new[] { "at", "on", "the", "of", "and", "a", "an" };
        ScheduleParser.HalfHourWords = new string[0];
        ScheduleParser.MorningWords = new[] { "in the morning", "a.m.", "am" };
        ScheduleParser.EveningWords = new[] { "in the evening", "p.m.", "pm" };
        ScheduleParser.SpecialWords = new[] { "in", "after" };
        ScheduleParser.ShortOffsetWords = new[] { "half" };
        ScheduleParser.LongOffsetWords = new[] { "one half", "hour half", "minute half" };
        ScheduleParser.TimeOfDayWords = new[] { new[] { "midnight" }, new[] { "morning" }, new[] { "afternoon" }, new[] { "noon", "midday" }, new[] { "evening" }, new[] { "night", "tonight" } };
        ScheduleParser.UnitWords = new[] { new[] { "sec" }, new[] { "min" }, new[] { "hour" }, new[] { "day" }, new[] { "week" }, new[] { "month" }, new[] { "year" } };
        ScheduleParser.RelativeDayWords = new[] { new[] { "today", "now" }, new[] { "tomorrow" }, new[] { "day after tomorrow" } };
    }

    static DateTime Read(ScheduleEventType type, string text)
    {
        var actions = new List<CommandAction> { new CommandAction(ActionType.Say, new[] { "hello" }) };
        return new ScheduleParser(new[] { ((int)type).ToString(), text }, actions).ResultDate;
    }

    [Fact]
    public void ScheduleParserReadsTheSchedulesAStepHolds()
    {
        var now = new DateTime(2030, 1, 10, 12, 0, 0);
        UseEnglishWords(now);

        // A time of day: later today, or tomorrow once it has passed.
        Assert.Equal(new DateTime(2030, 1, 10, 18, 30, 0), Read(ScheduleEventType.SchedulableCommand, "at 18:30"));
        Assert.Equal(new DateTime(2030, 1, 11, 9, 15, 0), Read(ScheduleEventType.SchedulableCommand, "9:15"));
        // A date.
        Assert.Equal(new DateTime(2030, 3, 5, 10, 0, 0), Read(ScheduleEventType.SchedulableCommand, "march 5 10"));
        // An interval from now.
        Assert.Equal(now.AddMinutes(10), Read(ScheduleEventType.ScheduledCommand, "in 10 minutes"));
        Assert.Equal(now.AddMinutes(30), Read(ScheduleEventType.ScheduledCommand, "in half an hour"));
        Assert.Equal(now.AddDays(1).Date, Read(ScheduleEventType.SchedulableCommand, "tomorrow"));
        // What it cannot read leaves the date unset, which the reminder service refuses.
        Assert.Equal(default(DateTime), Read(ScheduleEventType.SchedulableCommand, "whenever you like"));
        Assert.Equal(default(DateTime), Read(ScheduleEventType.SchedulableCommand, ""));
    }

    /// <summary>
    /// The help page reads the change log through ServerApi.GetChangelog (its culture comes from
    /// LocalizationManager, a WPF class, so the request is made here as ServerApi makes it) and
    /// parses it into ChangeLog items.
    /// </summary>
    [Fact]
    public async Task ChangeLogReadFromTheServerListsItsReleases()
    {
        var data = Directory.CreateTempSubdirectory("ixrelio-changelog").FullName;
        File.WriteAllText(Path.Combine(data, "changelog.json"),
            "[{\"Version\":\"1.2\",\"Date\":\"2030-01-05T00:00:00\",\"ChangeLogItems\":[\"Reminders\",\"Gifts\"]}," +
            "{\"Version\":\"1.1\",\"Date\":\"2029-12-01T00:00:00\",\"ChangeLogItems\":[\"Help page\"]}]");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        listener.Stop();
        var app = Ixrelio.Server.ServerHost.Start(url, data);
        try
        {
            using (var http = new HttpClient())
            {
                var first = JsonConvert.DeserializeObject<List<ChangeLog>>(await http.GetStringAsync(url + "getchangelog?skip=0&take=5&culture=en-US"));
                var next = JsonConvert.DeserializeObject<List<ChangeLog>>(await http.GetStringAsync(url + "getchangelog?skip=2&take=5&culture=en-US"));

                Assert.Equal(new[] { "1.2", "1.1" }, first.ConvertAll(c => c.Version));
                Assert.Equal(new DateTime(2030, 1, 5), first[0].Date);
                Assert.Equal(new[] { "Reminders", "Gifts" }, first[0].ChangeLogItems);
                // An empty page tells the help page the log is over.
                Assert.Empty(next);
            }
        }
        finally
        {
            await app.StopAsync();
        }
    }
}
