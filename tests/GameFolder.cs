using System;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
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
        Game.IsLoading = false;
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

    protected const int Michael = 225514697, Franklin = -1692214353, Trevor = -1686040670;
    protected static readonly Vector3 StartPoint = new Vector3(408.7496f, -1637.05f, 29.29195f);
    protected static readonly Vector3 DropOff = new Vector3(401.7901f, -1632.631f, 28.93431f);

    protected static Ped Player { get { return Game.Player.Character; } }
    protected static Ped Tonya { get { return World.Entities.OfType<Ped>().Single(); } }
    protected static Vehicle Truck { get { return World.Entities.OfType<Vehicle>().Single(v => v.Model.Name == "towtruck"); } }
    protected static Vehicle Wreck { get { return World.Entities.OfType<Vehicle>().Single(v => v.Model.Name != "towtruck"); } }
    protected static Blip Route { get { return World.Blips.Single(b => b.ShowRoute); } }

    // The script, the intro already shown in an earlier session, the player as Michael.
    protected static TonyaJobsV Script()
    {
        WriteIni("TonyaTow.ini", false);
        Player.Model = new Model(Michael);
        return new TonyaJobsV();
    }

    // Context at the start point: the job starts on that tick.
    protected static TonyaJobsV StartedJob()
    {
        TonyaJobsV script = Script();
        Player.Position = StartPoint;
        Game.HeldControls.Add(Control.Context);
        Tick(script);
        return script;
    }

    // The example's goto: the player, with the truck that the player drives and the car it tows.
    protected static void Goto(Vector3 position)
    {
        Player.Position = position;
        if (Player.CurrentVehicle != null)
        {
            Player.CurrentVehicle.Position = position;
            if (Player.CurrentVehicle.TowedVehicle != null) Player.CurrentVehicle.TowedVehicle.Position = position;
        }
    }

    // In the truck, the wreck attached, at the drop-off.
    protected static TonyaJobsV TowedToDropOff()
    {
        TonyaJobsV script = StartedJob();
        Player.SetIntoVehicle(Truck, VehicleSeat.Driver);
        Truck.TowedVehicle = Wreck;
        Goto(DropOff);
        Tick(script);
        return script;
    }

    protected static void WriteIni(string name, bool showIntroMessage)
    {
        File.WriteAllText(Path.Combine(Scripts, name), "[Saving]\nshowIntroMessage = " + showIntroMessage + "\n");
    }
}
