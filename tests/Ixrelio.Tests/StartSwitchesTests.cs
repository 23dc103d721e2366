using System.Collections.Generic;
using Xunit;

[Collection("Program state")]   // the schedule clock, the local-site addresses and AppBootstrap's settings are shared
public class StartSwitchesTests
{
    [Fact]
    public void SwitchesReachTheirOwnersAndOnlyThePlainStartOpensTheWindow()
    {
        var reached = new List<string>();
        StartSwitches Switches() => new StartSwitches
        {
            // The same owners App.Main gives for these three; the helper processes are recorded.
            LocalSite = AppEnvironment.ResetBaseUrl,
            Log = () => AppEnvironment.IsVerboseLog = true,
            Restarted = () => AppEnvironment.IsRestarted = true,
            Hooks = () => reached.Add("hooks"),
            Handler = () => reached.Add("handler"),
            Uninstall = () => reached.Add("uninstall"),
            NativeHost = () => reached.Add("native host")
        };

        var start = Switches();
        Assert.True(start.Run(new[] { "-localSite", "-log", "-restarted", "-phrase", "open notepad" }));
        Assert.Equal(AppEnvironment.LocalSiteUrl, AppEnvironment.BaseUrl);
        Assert.True(AppEnvironment.IsVerboseLog);
        Assert.True(AppEnvironment.IsRestarted);
        Assert.Equal("open notepad", start.Phrase);
        Assert.Empty(reached);

        Assert.False(Switches().Run(new[] { "-hooks" }));
        Assert.False(Switches().Run(new[] { "-cpu" }));
        Assert.False(Switches().Run(new[] { "-memory" }));
        Assert.False(Switches().Run(new[] { "-handler" }));
        Assert.False(Switches().Run(new[] { "-uninstall" }));
        Assert.False(Switches().Run(new[] { DataCache.ChromeExtensionOriginPrefix + "abc/" }));
        Assert.Equal(new[] { "hooks", "handler", "handler", "handler", "uninstall", "native host" }, reached);

        var plain = Switches();
        Assert.True(plain.Run(new string[0]));
        Assert.Null(plain.Phrase);
    }
}
