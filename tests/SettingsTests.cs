/*
 * Checks TonyaTow.ini's intro flag: a first run writes showIntroMessage = True, and a stored False
 * keeps every notification from showing.
 */
using System.IO;
using GTA;
using Xunit;

public class SettingsTests : GameFolder
{
    [Fact]
    public void FirstRunWritesTheIntroFlagAndAStoredFalseKeepsTheIntroAway()
    {
        new TonyaJobsV();
        Assert.Matches(@"\[Saving\]\s+showIntroMessage = True", File.ReadAllText(Path.Combine(Scripts, "TonyaTow.ini")));

        WriteIni("TonyaTow.ini", false);
        TonyaJobsV script = new TonyaJobsV();
        Game.Player.Character.Model = new Model(225514697);
        Tick(script);
        Assert.DoesNotContain(Game.Shown, line => line.Contains("notification"));
    }
}
