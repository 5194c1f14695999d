using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using Xunit;

public class BlipTests : GameFolder
{
    [Fact]
    public void TheStartBlipTakesTheCharactersColourAndAnotherModelKeepsIt()
    {
        TonyaJobsV script = Script();
        // Rows run in order on one script: model 1234 is none of the three characters and expects
        // yellow because Trevor's row just before set yellow, which the blip keeps.
        var colours = new[] { new { Model = Michael, Colour = BlipColor.Blue }, new { Model = Franklin, Colour = BlipColor.Green },
            new { Model = Trevor, Colour = BlipColor.Yellow }, new { Model = 1234, Colour = BlipColor.Yellow } };
        foreach (var row in colours)
        {
            Player.Model = new Model(row.Model);
            Tick(script);
            // Single fails if a tick adds a second start blip rather than updating the one already
            // there.
            Blip blip = World.Blips.Single();
            Assert.Equal(row.Colour, blip.Color);
            Assert.Equal(BlipSprite.TowTruck, blip.Sprite);
            Assert.True(blip.IsShortRange);
            Assert.Equal("Impound", blip.Name);
            Assert.Equal(StartPoint, blip.Position);
        }
    }

    [Fact]
    public void NothingHappensWhileTheGameLoads()
    {
        TonyaJobsV script = Script();
        Game.IsLoading = true;
        Tick(script);
        Assert.Empty(World.Blips);
    }
}

public class IntroTests : GameFolder
{
    [Theory]
    [InlineData(Michael, true, "Wassup Michael! Franklin was tellin me about u. Come work fo me, it'll pay good.")]
    [InlineData(Franklin, false, "Heeeeyy Franklin!! ;) I got sum work fo yo sweet ass cuz JB aint doin so good.")]
    [InlineData(Trevor, true, "Oh.. Uh.. Hey Trevor. I got sum work if you wanna help.")]
    public void TheIntroShowsOnceAndIsSavedAsShown(int model, bool card, string text)
    {
        // Built without Script(), so TonyaTow.ini is absent and the intro is still to show.
        TonyaJobsV script = new TonyaJobsV();
        Player.Model = new Model(model);
        Tick(script);
        Tick(script);
        // Worked times: Michael's card at 0 ms, text at 3000, help at 8000, clock at 13000;
        // Franklin has no card, so text at 0, help at 5000, clock at 10000.
        int textAt = card ? 3000 : 0;
        var expected = new List<string> { "[" + textAt + " ms] notification CHAR_TOW_TONYA Tonya / Yo: " + text,
            "[" + (textAt + 5000) + " ms] help text: You can find the Davis Sheriff impound with a ~BLIP_TOW_TRUCK~ marked on the map." };
        if (card) expected.Insert(0, "[0 ms] notification CHAR_TOW_TONYA New Contact / Tonya: ");
        // Take compares only the leading lines, so anything shown after the intro does not fail
        // the test.
        Assert.Equal(expected, Game.Shown.Take(expected.Count));
        Assert.Equal(textAt + 10000, Game.GameTime);
        Assert.Contains("showIntroMessage = False", File.ReadAllText(Path.Combine(Scripts, "TonyaTow.ini")));
    }

    [Fact]
    public void NoIntroWhileAMinigameRuns()
    {
        TonyaJobsV script = new TonyaJobsV();
        World.IsMinigameInProgress = true;
        Tick(script);
        Assert.Empty(Game.Shown);
    }

    [Theory]
    [InlineData(true, 20000)]
    [InlineData(false, 0)]
    public void TheIntroWaits20sOnlyWhileSimeonsIntroIsPending(bool simeonIntro, int cardAt)
    {
        // A pending Simeon intro (True) moves the contact card to 20000 ms; False leaves it at 0
        // ms.
        WriteIni("SimeonRepo.ini", simeonIntro);
        TonyaJobsV script = new TonyaJobsV();
        Player.Model = new Model(Michael);
        Tick(script);
        Assert.StartsWith("[" + cardAt + " ms] notification CHAR_TOW_TONYA New Contact", Game.Shown[0]);
    }
}

public class StartTests : GameFolder
{
    const string Prompt = "Press ~INPUT_CONTEXT~ to start mission.";

    [Fact]
    public void ContextStartsTheJobOnlyWithinTheStartZone()
    {
        TonyaJobsV script = Script();
        Tick(script);
        Player.Position = StartPoint;
        Tick(script);
        Assert.Equal(Prompt, Game.HelpText);

        // Same X and Z as the start point, 10.05 m away in Y: outside the zone, so the prompt
        // clears and Context starts nothing.
        Player.Position = new Vector3(408.7496f, -1627f, 29.29195f);
        Game.HeldControls.Add(Control.Context);
        Tick(script);
        Assert.Null(Game.HelpText);
        Assert.Empty(World.Entities);

        Player.Position = StartPoint;
        Game.HeldControls.Add(Control.Context);
        Tick(script);
        // Tonya exists only once the job starts, and she is placed at the drop-off.
        Assert.Equal(DropOff, Tonya.Position);
    }

    [Fact]
    public void ThePromptIsDrawnAgainWhenTheInputModeChanges()
    {
        TonyaJobsV script = Script();
        Tick(script);
        Player.Position = StartPoint;
        Tick(script);
        Game.CurrentInputMode = InputMode.GamePad;
        Tick(script);
        Tick(script);
        // One prompt on entering the zone and one after the switch to GamePad; the last tick, with
        // no change, draws none.
        Assert.Equal(2, Game.Shown.Count(line => line.EndsWith(Prompt)));
    }

    [Fact]
    public void OnGamepadTheFirstTickInTheZoneAfterAStartStartsNothing()
    {
        TonyaJobsV script = StartedJob();
        // Killing Tonya ends the job on the next tick and leaves the player in the start zone.
        Tonya.IsDead = true;
        Tick(script);
        Game.CurrentInputMode = InputMode.GamePad;
        Game.HeldControls.Add(Control.ScriptPadRight);
        // This first gamepad tick in the zone after a start spawns no ped even with ScriptPadRight
        // held; the next one does.
        Tick(script);
        Assert.Empty(World.Entities.OfType<Ped>());
        Game.HeldControls.Add(Control.ScriptPadRight);
        Tick(script);
        Assert.Single(World.Entities.OfType<Ped>());
    }
}

public class TowJobTests : GameFolder
{
    /// <summary>
    /// Wreck spawn points, keyed by X, each mapped to the heading its wreck must get; a wreck at an
    /// X not listed makes the lookup throw.
    /// </summary>
    static readonly Dictionary<float, float> RotationZByPointX = new Dictionary<float, float> { { 1370.193f, -57.84838f }, { 1261.074f, 90.76004f },
        { 208.3941f, -44.6986f }, { 11.4606f, 46.48472f }, { -7.647479f, 48.06686f }, { -224.2476f, 119.716f }, { 209.9103f, -133.2983f },
        { 289.6209f, -130.9664f }, { 412.1269f, -42.62406f } };

    /// <summary>
    /// Shown(1) is the latest line, Shown(2) the one before it.
    /// </summary>
    static string Shown(int back) { return Game.Shown[Game.Shown.Count - back]; }

    [Fact]
    public void TheJobLeadsFromTheTruckToTheWreckAndBackToTheDropOff()
    {
        TonyaJobsV script = StartedJob();
        Assert.Equal("[0 ms] screen fades out over 0 ms", Game.Shown[0]);
        // Fade out at once, 5000 ms of waiting, then a 3000 ms fade in.
        Assert.Equal("[5000 ms] screen fades in over 3000 ms", Game.Shown[1]);
        Assert.Equal(-892841148, Tonya.Model.Hash);
        Assert.Equal(Truck, Tonya.CurrentVehicle);
        Assert.Equal(VehicleSeat.Passenger, Tonya.Seat);
        Assert.Equal(DropOff, Truck.Position);
        Assert.Contains(Wreck.Model.Name, new[] { "minivan", "washington", "vigero", "blista", "peyote", "baller", "rapidgt2", "intruder", "bullet", "banshee", "sabregt" });
        Assert.Equal(RotationZByPointX[Wreck.Position.X], Wreck.Rotation.Z);
        Assert.False(Wreck.IsDriveable);
        Assert.NotNull(Wreck.SmashedWindow);
        // No tow-truck sprite blip remains while the job runs.
        Assert.DoesNotContain(World.Blips, b => b.Sprite == BlipSprite.TowTruck);
        Assert.Equal(BlipColor.Blue, Route.Color);
        Assert.Equal(Truck.Position, Route.Position);
        Assert.EndsWith("Get in the ~b~tow truck~w~.", Shown(1));

        Player.SetIntoVehicle(Truck, VehicleSeat.Driver);
        Tick(script);
        Assert.Equal(BlipColor.Red, Route.Color);
        Assert.Equal(Wreck.Position, Route.Position);
        Assert.EndsWith("Go to the ~r~vehicle~w~, and attach it to the truck.", Shown(1));

        Goto(Wreck.Position);
        Tick(script);
        // Shown(2): one more line follows the crane help on this tick.
        Assert.EndsWith("help text: Use the ~INPUT_VEH_MOVE_UD~ to raise and lower the crane.", Shown(2));

        Truck.TowedVehicle = Wreck;
        Tick(script);
        Assert.Equal(BlipColor.Yellow, Route.Color);
        Assert.Equal(DropOff, Route.Position);
        Assert.EndsWith("Tow the car to the ~y~impound~w~.", Shown(1));

        Goto(DropOff);
        Tick(script);
        Assert.EndsWith("help text: Hold ~INPUT_VEH_HEADLIGHT~ to drop off the vehicle.", Shown(2));
    }

    [Fact]
    public void ReleasingTheWreckAtTheDropOffPays10000()
    {
        TonyaJobsV script = TowedToDropOff();
        // Detaching at the drop-off is what completes the job.
        Truck.TowedVehicle = null;
        Tick(script);
        Assert.EndsWith("mission passed message for 5000 ms: Mission Complete", Game.Shown.Last());
        Assert.Equal(10000, Game.Player.Money);
    }

    [Fact]
    public void LeavingTheDropOffWithTheWreckAttachedTakesTheDropOffBack()
    {
        TonyaJobsV script = TowedToDropOff();
        // 11.631 m from the drop-off in Y; detaching here pays nothing.
        Goto(new Vector3(401.7901f, -1620f, 28.93431f));
        Tick(script);
        Truck.TowedVehicle = null;
        Tick(script);
        Tick(script);
        Assert.Equal(0, Game.Player.Money);
        // Wreck uses Single, so this checks that exactly one vehicle other than the tow truck is
        // still there.
        Assert.NotNull(Wreck);
    }
}

public class EndTests : GameFolder
{
    [Theory]
    [InlineData("tonya")]
    [InlineData("truck")]
    [InlineData("wreck")]
    [InlineData("player")]
    [InlineData("switch")]
    public void ADeathOrASwitchEndsTheJobWithNoPay(string failure)
    {
        TonyaJobsV script = StartedJob();
        switch (failure)
        {
            case "tonya": Tonya.IsDead = true; break;
            case "truck": Truck.IsDead = true; break;
            case "wreck": Wreck.IsDead = true; break;
            case "player": Player.IsDead = true; break;
            case "switch": World.IsPlayerSwitchInProgress = true; break;
        }
        Tick(script);
        Tick(script);
        // The player's ped is made by Player, not World, so it isn't in World.Entities; no ped
        // left means Tonya was removed.
        Assert.DoesNotContain(World.Entities, e => e is Ped);
        Assert.DoesNotContain(Game.Shown, line => line.Contains("Mission Complete"));
        Assert.Equal(0, Game.Player.Money);
    }

    [Fact]
    public void AfterAJobTheTruckStaysUndriveableAndTheStartBlipComesBack()
    {
        TonyaJobsV script = StartedJob();
        Vehicle truck = Truck;
        Tonya.IsDead = true;
        Tick(script);
        Tick(script);
        Assert.Empty(World.Blips);
        // Only the truck stays: Tonya and the wreck are gone, and the truck is kept but not
        // driveable.
        Assert.Equal(new Entity[] { truck }, World.Entities);
        Assert.False(truck.IsDriveable);

        // The start blip comes back one tick after the cleanup.
        Tick(script);
        Assert.Equal(BlipSprite.TowTruck, World.Blips.Single().Sprite);

        Game.HeldControls.Add(Control.Context);
        Tick(script);
        // A new job deletes the old truck; Truck's Single then checks that exactly one tow truck
        // exists.
        Assert.DoesNotContain(truck, World.Entities);
        Assert.NotNull(Truck);
    }
}
