using System;
using System.IO;
using GTA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays in a fresh game folder: the working directory is the folder whose scripts/
// holds the tests, with no INI file in it, and the stand-in world starts empty.
public abstract class GameFolder
{
    protected static readonly string Scripts = AppDomain.CurrentDomain.BaseDirectory;

    protected GameFolder()
    {
        Environment.CurrentDirectory = Path.GetDirectoryName(Scripts.TrimEnd('/', '\\'));
        File.Delete(Path.Combine(Scripts, "TonyaTow.ini"));
        File.Delete(Path.Combine(Scripts, "SimeonRepo.ini"));
        World.Entities.Clear();
        World.Blips.Clear();
        World.IsMinigameInProgress = false;
        Game.Shown.Clear();
        Game.GameTime = 0;
        Game.HelpText = null;
        Game.CurrentInputMode = InputMode.MouseAndKeyboard;
        Game.Player = new Player();
    }

    // A frame, as the example raises it: controls are held and a switch is in progress for one tick.
    protected static void Tick(TonyaJobsV script)
    {
        script.RaiseTick();
        Game.HeldControls.Clear();
        World.IsPlayerSwitchInProgress = false;
    }

    protected static void WriteIni(string name, bool showIntroMessage)
    {
        File.WriteAllText(Path.Combine(Scripts, name), "[Saving]\nshowIntroMessage = " + showIntroMessage + "\n");
    }
}
