using System;
using System.Collections.Generic;
using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using NanoJson;
using Xunit;

public class JsonTests
{
    [Fact]
    public void OptInTypeKeepsOnlyItsNamedMembers()
    {
        var schedule = new ScheduleParser { ResultDate = new DateTime(2026, 5, 4, 7, 30, 0), Handle = new IntPtr(42) };
        schedule.Actions = new List<CommandAction> { new CommandAction(ActionType.Pause, new[] { "100" }) };

        var json = JsonConvert.SerializeObject(schedule);
        var back = JsonConvert.DeserializeObject<ScheduleParser>(json);

        Assert.Contains("\"D\"", json);
        Assert.DoesNotContain("Handle", json);
        Assert.Equal(schedule.ResultDate, back.ResultDate);
        Assert.Equal(ActionType.Pause, back.Actions[0].Type);
        Assert.Equal(new[] { "100" }, back.Actions[0].Parameters);
    }
}
