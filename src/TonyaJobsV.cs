/*
 * Runs a repeatable tow-truck job. Each tick it identifies the player character, keeps a
 * short-range marker at the start point, and shows a one-time introduction whose shown flag
 * persists in TonyaTow.ini. Standing within 10 units of the start and pressing the context control
 * (or pad right on a gamepad) sets inMission, so Mission runs every tick. SpawnObjects creates
 * Tonya, the tow truck and a randomly placed damaged car, and Mission then guides the player by
 * swapping blips and subtitles. EndMission clears inMission, and the next tick's CleanUp resets
 * the flags and removes the entities once, guarded by cleanedUp.
 */
using System;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using NativeUI;
using MadMilkman;
using System.IO;
using System.Collections.Generic;
using MadMilkman.Ini;

/// <summary>
/// All mission progress lives in fields, because the Tick handler is entered again each frame and
/// keeps nothing in locals between calls.
/// </summary>
public class TonyaJobsV : Script
{
    Blip tonyaBlip;
    Blip impoundBlip;
    Blip towTruckBlip;
    Blip vehicleBlip;
    /// <summary>
    /// Each created* flag records whether the matching blip currently exists, so a blip is added or
    /// removed once per state change rather than on every tick.
    /// </summary>
    bool createdTonyaBlip;
    bool createdImpoundBlip;
    bool createdVehicleBlip;
    bool createdTowTruckBlip;
    Ped tonya;

    /// <summary>
    /// Distances are in world units and are compared against Vector3.DistanceTo results.
    /// </summary>
    const float DIST_TO_START_MISSION = 10f;
    const float DIST_TO_END_MISSION = 10f;
    /// <summary>
    /// This is in milliseconds and serves two uses: the pause after the contact notification and
    /// the length of the fade-in after spawning.
    /// </summary>
    const int TIME_TO_END_MISSION = 3000;
    const int PED_DRIVE_SPEED = 10;
    /// <summary>
    /// This is the subtitle duration in milliseconds.
    /// </summary>
    const int SHOW_SUB_TIME = 10000;

    string charName;

    Vehicle v;
    Vehicle towTruck;

    string[] vehicleModels;

    /// <summary>
    /// These are parallel arrays. The rotation at index i belongs to the point at index i, and
    /// SetupPosRotMap joins them into posRotMap.
    /// </summary>
    Vector3[] spawnPoints;
    Vector3[] spawnRotations;

    public TonyaJobsV()
    {

        Tick += TonyaJobsV_Tick;
        KeyDown += TonyaJobsV_KeyDown;
        KeyUp += TonyaJobsV_KeyUp;

        vehicleModels = new string[] { "minivan", "washington", "vigero", "blista", "peyote", "baller", "rapidgt2", "intruder", "bullet", "banshee", "sabregt" };

        spawnPoints = new Vector3[] { new Vector3(1370.193f, -2008.597f, 53.0236f), new Vector3(1261.074f, -1973.869f,42.90487f), new Vector3(208.3941f, -1860.155f,26.64834f), new Vector3(11.4606f, -1765.088f, 28.81559f), new Vector3(-7.647479f, -1744.436f, 28.81684f), new Vector3(-224.2476f, -1793.975f, 29.04957f), new Vector3(209.9103f, -2068.558f, 17.77114f), new Vector3(289.6209f, -2194.919f, 9.601641f), new Vector3(412.1269f, -2066.594f, 20.97862f) };

        spawnRotations = new Vector3[] { new Vector3(10.10369f, -7.049f, -57.84838f), new Vector3(0.01848285f, 0.002698679f, 90.76004f), new Vector3(0.6776946f, -10.35043f, -44.6986f), new Vector3(0.636027f, -12.49532f, 46.48472f), new Vector3(0.6267461f, -11.8384f, 48.06686f), new Vector3(0.4771721f, -11.38577f, 119.716f), new Vector3(1.559566f, -7.383071f, -133.2983f), new Vector3(0.4358474f, -10.16754f, -130.9664f), new Vector3(0.7400085f, -12.28696f, -42.62406f) };

        // This call must come after both arrays are assigned, because it reads them by index.
        SetupPosRotMap();

        // Field initializers run before this body, so a newly created file stores showIntroMessage
        // as "True".
        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\TonyaTow.ini"))
        {
            file = new IniFile();
            file.Sections.Add("Saving");
            file.Sections["Saving"].Keys.Add("showIntroMessage");

            file.Sections["Saving"].Keys["showIntroMessage"].Value = showIntroMessage.ToString();
            file.Save(FILE_NAME);
        }
        // The file is reloaded even when it was just written, so a previously saved "False"
        // suppresses the intro. bool.Parse accepts only true/false text, ignoring case, and throws
        // on anything else.
        file = new IniFile();
        file.Load(FILE_NAME);

        showIntroMessage = bool.Parse(file.Sections["Saving"].Keys["showIntroMessage"].Value);
        file.Save(FILE_NAME);
    }
    bool showedStartMessage;
    bool removedHelpText;
    bool inMission;
    bool spawnedObjects;
    bool pressedKey;
    bool showGetInVehSub;
    bool showGoToCarSub;
    bool showGoToImpSub;
    bool showHelpKeyForTow;
    bool showHelpKeyForTow2;
    bool showIntroMessage = true;
    bool canFinishMission;
    bool setGamepad;

    IniFile file;
    /// <summary>
    /// This starts true so CleanUp does nothing on ticks before the first mission, while v and
    /// tonya have not been created.
    /// </summary>
    bool cleanedUp = true;

    const string FILE_NAME = "scripts\\TonyaTow.ini";

    IniFile simeonFile;
    const string SIM_FILE_NAME = "scripts\\SimeonRepo.ini";

    /// <summary>
    /// The prompt and Tonya's blip sit at the start point. Tonya and the truck spawn at the end
    /// point, and the towed car must be brought within 10 units of it.
    /// </summary>
    Vector3 missionStartPoint = new Vector3(408.7496f, -1637.05f, 29.29195f);
    Vector3 missionEndPoint = new Vector3(401.7901f, -1632.631f, 28.93431f);

    /// <summary>
    /// Vector3 is a struct, so keys compare by component values. SpawnObjects looks up an element
    /// taken from spawnPoints, which matches its key exactly. Two identical spawn points would make
    /// Add throw.
    /// </summary>
    Dictionary<Vector3, Vector3> posRotMap = new Dictionary<Vector3, Vector3>();

    /// <summary>
    /// Pairs points with rotations by index. The loop reads spawnRotations[i] for every point, so
    /// there must be at least as many rotations as points. With no rotations it notifies and leaves
    /// the map empty.
    /// </summary>
    void SetupPosRotMap()
    {
        if (spawnRotations.Length == 0)
        {
            GTA.UI.Notify("An error has occured in TonyaJobs.");
            return;
        }

        for (int i = 0; i < spawnPoints.Length; i++)
        {
            posRotMap.Add(spawnPoints[i], spawnRotations[i]);
        }
    }
    private void TonyaJobsV_KeyUp(object sender, KeyEventArgs e)
    {
    }

    private void TonyaJobsV_KeyDown(object sender, KeyEventArgs e)
    {
     
    }

    void TonyaJobsV_Tick(object sender, EventArgs e)
    {
        // Ticks do nothing while the game is loading.
        while(Game.IsLoading)
        {
            return;
        }
        // Maps the player model hash to a character name. For any other model, charName keeps its
        // previous value, which is null until one of the three matches.
        switch (Game.Player.Character.Model.Hash)
        { 
            case 225514697:
                charName = "Michael";
                break;
      
            case -1692214353:
                charName = "Franklin";
                break;

            case -1686040670:
                charName = "Trevor";
                break;          
        }

        // The blip is created only while createdTonyaBlip is false. After CleanUp resets that
        // flag, this call recreates the blip that SpawnObjects removed.
        CreateTonyaBlip();

        if (tonyaBlip != null)
        {
            switch (charName)
            {
                case "Michael":
                    tonyaBlip.Color = BlipColor.Blue;
                    break;

                case "Franklin":
                    tonyaBlip.Color = BlipColor.Green;
                    break;

                case "Trevor":
                    tonyaBlip.Color = BlipColor.Yellow;
                    break;
            }
        }
        // The intro is shown at most once per session through showedStartMessage, and only while
        // the saved flag is still true and no minigame is running.
        if (!showedStartMessage && !Function.Call<bool>(Hash.IS_MINIGAME_IN_PROGRESS)
            && !Function.Call<bool>(Hash.DOES_SCRIPT_EXIST) && showIntroMessage)
        {
            // If SimeonRepo.ini exists and its own intro flag is true, this intro is delayed by 20
            // seconds.
            if(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\SimeonRepo.ini"))
            {
                simeonFile = new IniFile();
                simeonFile.Load(SIM_FILE_NAME);
                if(bool.Parse(simeonFile.Sections["Saving"].Keys["showIntroMessage"].Value))
                {
                    Wait(20000);
                }
            }   
            ShowStartMessage();
            showedStartMessage = true;
        }

        if (Game.Player.Character.Position.DistanceTo(missionStartPoint) < DIST_TO_START_MISSION && !inMission)
        {
            // removedHelpText also means the prompt needs drawing. Changing input mode sets it, so
            // the prompt is drawn again on the next tick.
            if (removedHelpText)
            {
                FloatingHelpText("Press ~INPUT_CONTEXT~ to start mission.");
                removedHelpText = false;
            }
            if(Game.CurrentInputMode == InputMode.GamePad)
            {
                if(!setGamepad)
                {
                    removedHelpText = true;
                    setGamepad = true;
                }
            }
            else
            {
                if(setGamepad)
                {
                    removedHelpText = true;
                    setGamepad = false;
                }
            }
            // Keyboard and mouse start the job with Context. A gamepad needs ScriptPadRight and
            // pressedKey false, so the button has to be released, which resets pressedKey, before
            // a press counts again.
            if ((Game.IsControlPressed(2, GTA.Control.Context) && Game.CurrentInputMode == InputMode.MouseAndKeyboard) || (Game.IsControlPressed(2, GTA.Control.ScriptPadRight) && Game.CurrentInputMode == InputMode.GamePad && !pressedKey))
            {
                inMission = true;
                pressedKey = true;
            }
            else
            {
                pressedKey = false;
            }

        }
        else
        {
            // When the player leaves the area, help messages are cleared once and the prompt is
            // marked for redrawing on return.
            if (!removedHelpText)
            {
                RemoveHelpText();
                removedHelpText = true;
            }
        }
        // Clearing cleanedUp marks that entities exist. Once EndMission clears inMission, the else
        // branch runs CleanUp on the following tick.
        if (inMission)
        {
            cleanedUp = false;
            Mission();
        }

        else { CleanUp(); }
    }

    void ShowStartMessage()
    {
        // Franklin skips the "New Contact" notification. The others see it first, followed by a
        // 3-second pause.
        if (charName != "Franklin")
        {
            Function.Call(Hash._SET_NOTIFICATION_TEXT_ENTRY, "STRING");

            Function.Call<int>(Hash._SET_NOTIFICATION_MESSAGE, "CHAR_TOW_TONYA", "CHAR_TOW_TONYA", false, 3, "New Contact", "Tonya");
            Function.Call<int>(Hash._DRAW_NOTIFICATION, false);

            Wait(TIME_TO_END_MISSION);

        }
        Function.Call(Hash._SET_NOTIFICATION_TEXT_ENTRY, "STRING");

        // A charName outside the three cases adds no text component before the notification is
        // drawn.
        switch (charName)
        {
            case "Michael":
                Function.Call(Hash._ADD_TEXT_COMPONENT_STRING3, "Wassup " + charName + "! Franklin was tellin me about u. Come work fo me, it'll pay good.");
                break;

            case "Franklin":
                Function.Call(Hash._ADD_TEXT_COMPONENT_STRING3, "Heeeeyy " + charName + "!! ;) I got sum work fo yo sweet ass cuz JB aint doin so good.");
                break;

            case "Trevor":
                Function.Call(Hash._ADD_TEXT_COMPONENT_STRING3, "Oh.. Uh.. Hey " + charName + ". I got sum work if you wanna help.");
                break;
        }

        Function.Call<int>(Hash._SET_NOTIFICATION_MESSAGE, "CHAR_TOW_TONYA", "CHAR_TOW_TONYA", false, 1, "Tonya", "Yo");
        Function.Call<int>(Hash._DRAW_NOTIFICATION, false);
        Wait(5000);
        FloatingHelpText("You can find the Davis Sheriff impound with a ~BLIP_TOW_TRUCK~ marked on the map.");
        Wait(5000);
        // Writing false back to the INI keeps the intro from appearing in later sessions.
        showIntroMessage = false;
        file = new IniFile();
        file.Load(FILE_NAME);
        file.Sections["Saving"].Keys["showIntroMessage"].Value = showIntroMessage.ToString();
        file.Save(FILE_NAME);
    }


    /// <summary>
    /// Tokens such as ~INPUT_CONTEXT~ in the text are passed to the game as part of the help
    /// string.
    /// </summary>
    void FloatingHelpText(string text)
    {
        Function.Call(Hash._SET_TEXT_COMPONENT_FORMAT, "STRING");
        Function.Call(Hash._ADD_TEXT_COMPONENT_STRING3, text);
        Function.Call(Hash._DISPLAY_HELP_TEXT_FROM_STRING_LABEL, 0, 1, 1, -1);
    }

    /// <summary>
    /// This clears all help messages on screen, not only those from this script.
    /// </summary>
    void RemoveHelpText()
    {
        Function.Call(Hash.CLEAR_ALL_HELP_MESSAGES);
    }

    void CreateTonyaBlip()
    {
        if(!createdTonyaBlip)
        {
            tonyaBlip = World.CreateBlip(missionStartPoint);
            tonyaBlip.Sprite = BlipSprite.TowTruck;
            tonyaBlip.IsShortRange = true;
            createdTonyaBlip = true;
            tonyaBlip.Name = "Impound";
        }
    }

    void Mission()
    {
        if (!inMission)
            return;

        // On the first mission tick it deletes the truck left from the previous job, because
        // CleanUp only made it undriveable. The screen then fades out, the entities spawn, and it
        // waits 5 seconds before fading in over 3 seconds.
        if (!spawnedObjects)
        {
            if(towTruck != null)
            {
                towTruck.Delete();
            }
            Game.FadeScreenOut(0);
            SpawnObjects();
            Wait(5000);
            Game.FadeScreenIn(TIME_TO_END_MISSION);
            spawnedObjects = true;
        }
        // Any death, or a character switch, ends the job as failed, so EndMission pays no reward.
        if (tonya.IsDead || towTruck.IsDead || v.IsDead || Game.Player.Character.IsDead || Function.Call<bool>(Hash.IS_PLAYER_SWITCH_IN_PROGRESS))
        {
            EndMission(true);
        }


        // There are three stages, chosen each tick. Out of the truck, a route goes to the truck.
        // In the truck with nothing hooked, a route goes to the car. With the car hooked, a route
        // goes to the impound.
        if (Game.Player.Character.CurrentVehicle == towTruck)
        {
            showGetInVehSub = false;


            if(createdTowTruckBlip)
            {
                towTruckBlip.Remove();
                createdTowTruckBlip = false;
            }


            if(!showGoToCarSub)
            {
                UI.ShowSubtitle("Go to the ~r~vehicle~w~, and attach it to the truck.", SHOW_SUB_TIME);
                showGoToCarSub = true;
            }

            if (Function.Call<bool>(Hash.IS_VEHICLE_ATTACHED_TO_TOW_TRUCK, towTruck, v))
            {
                // Inside 10 units of the end point, the drop-off hint shows once and
                // canFinishMission is set. The early return leaves the impound blip removed.
                if (towTruck.Position.DistanceTo(missionEndPoint) < DIST_TO_END_MISSION)
                {
                    showGoToImpSub = false;

                    if(!showHelpKeyForTow2)
                    {
                        FloatingHelpText("Hold ~INPUT_VEH_HEADLIGHT~ to drop off the vehicle.");
                        Wait(5000);
                        RemoveHelpText();
                        showHelpKeyForTow2 = true;
                    }

                    if (createdImpoundBlip)
                    {
                        impoundBlip.Remove();
                        createdImpoundBlip = false;
                    }

                    canFinishMission = true;

                    return;
                }

                // Hooked but outside the end zone, the finish flag is cleared. Detaching the car
                // there therefore returns to the "reach the vehicle" stage instead of finishing.
                showHelpKeyForTow2 = false;

                canFinishMission = false;
                if (createdVehicleBlip)
                {
                    vehicleBlip.Remove();
                    createdVehicleBlip = false;
                }

                if(!showGoToImpSub)
                {
                    UI.ShowSubtitle("Tow the car to the ~y~impound~w~.", SHOW_SUB_TIME);
                    showGoToImpSub = true;
                }
                if (!createdImpoundBlip)
                {
                    impoundBlip = World.CreateBlip(missionEndPoint);
                    impoundBlip.Sprite = BlipSprite.Standard;
                    impoundBlip.Color = BlipColor.Yellow;
                    impoundBlip.ShowRoute = true;
                    createdImpoundBlip = true;
                }
            }
            else
            {
                // Worked case: the truck reaches the end zone with the car hooked, which sets
                // canFinishMission. The player then holds the headlight control and the car
                // detaches. On the next tick the attachment check is false while canFinishMission
                // is still true, so EndMission reports success.
                if(!canFinishMission)
                {
                    // The crane hint shows once, when the truck first comes within 10 units of the
                    // car.
                    if(towTruck.Position.DistanceTo(v.Position) < DIST_TO_END_MISSION && !showHelpKeyForTow)
                    {
                        FloatingHelpText("Use the ~INPUT_VEH_MOVE_UD~ to raise and lower the crane.");
                        Wait(5000);
                        RemoveHelpText();
                        showHelpKeyForTow = true;
                    }

                    showGoToImpSub = false;
                    showHelpKeyForTow2 = false;
                    if(!createdVehicleBlip)
                    {
                        vehicleBlip = v.AddBlip();
                        vehicleBlip.Sprite = BlipSprite.Standard;
                        vehicleBlip.Color = BlipColor.Red;
                        vehicleBlip.ShowRoute = true;
                        createdVehicleBlip = true;
                    }
                    if (createdImpoundBlip)
                    {
                        impoundBlip.Remove();
                        createdImpoundBlip = false;
                    }

                }
                else
                {
                    EndMission();
                }

            }

        }
        else
        {
            // Leaving the truck drops both route blips and restores the truck's route blip.
            showGoToCarSub = false;
            showGoToImpSub = false;
            if (createdImpoundBlip)
            {
                impoundBlip.Remove();
                createdImpoundBlip = false;
            }
            if (createdVehicleBlip)
            {
                vehicleBlip.Remove();
                createdVehicleBlip = false;
            }
            if (!createdTowTruckBlip)
            {
                towTruckBlip = towTruck.AddBlip();
                towTruckBlip.Sprite = BlipSprite.Standard;
                towTruckBlip.Color = BlipColor.Blue;
                towTruckBlip.ShowRoute = true;
                createdTowTruckBlip = true;
            }
            if(!showGetInVehSub)
            {
                UI.ShowSubtitle("Get in the ~b~tow truck~w~.", SHOW_SUB_TIME);
                showGetInVehSub = true;
            }
        }
    }

    void SpawnObjects()
    {
        // Tonya joins the player's relationship group and rides in the passenger seat. The truck
        // blip is created here with its flag set, so Mission does not add a second one.
        tonya = World.CreatePed(new Model(-892841148), missionEndPoint);
        tonya.RelationshipGroup = Game.Player.Character.RelationshipGroup;
        towTruck = World.CreateVehicle("towtruck", missionEndPoint);
        tonya.SetIntoVehicle(towTruck, VehicleSeat.Passenger);
        towTruckBlip = towTruck.AddBlip();
        towTruckBlip.Sprite = BlipSprite.Standard;
        towTruckBlip.Color = BlipColor.Blue;
        towTruckBlip.ShowRoute = true;
        createdTowTruckBlip = true;

        // Random objects made in the same moment share a time-based seed, so the spawn point, the
        // model and the window all come from this one generator.
        Random rnd = new Random();

        // The chosen point is an element of spawnPoints, so the posRotMap lookup finds its paired
        // rotation.
        Vector3 randSpawnPoint = spawnPoints[rnd.Next(0, spawnPoints.Length)];

        Vector3 randomRotation = posRotMap[randSpawnPoint];

        try
        {

            v = World.CreateVehicle(vehicleModels[rnd.Next(0, vehicleModels.Length)], randSpawnPoint);

            v.Rotation = randomRotation;
            v.IsDriveable = false;

            // Random.Next excludes its upper bound, so the window index is 0, 1 or 2.
            v.SmashWindow((VehicleWindow)rnd.Next(0, 3));

        }
        catch
        {
            // If creating or setting up the car throws, only a notification appears.
            GTA.UI.Notify("Error");


        }

        // createdTonyaBlip stays true, so the start blip is not recreated until CleanUp resets it.
        tonyaBlip.Remove();
    }
    
    void EndMission(bool failed = false)
    {
        if (!failed)
        {
            // Success shows the passed banner for 5 seconds and adds 10000 to the player's money.
            BigMessageThread.MessageInstance.ShowMissionPassedMessage("Mission Complete", 5000);
            Game.Player.Money += 10000;
        }
        inMission = false;
        Wait(5000);
    }

    void CleanUp()
    {
        // This runs once per job, because cleanedUp is cleared only while a mission is active.
        if (!cleanedUp)
        {
            spawnedObjects = false;
            showGetInVehSub = false;
            showGoToCarSub = false;
            showGoToImpSub = false;
            canFinishMission = false;
            // Resetting this flag lets the next tick recreate the start blip.
            createdTonyaBlip = false;
            createdImpoundBlip = false;
            createdVehicleBlip = false;
            createdTowTruckBlip = false;
            showHelpKeyForTow = false;
            showHelpKeyForTow2 = false;

            if (impoundBlip != null)
            { impoundBlip.Remove(); }

            if (towTruckBlip != null)
            { towTruckBlip.Remove(); }
            if (vehicleBlip != null)
            { vehicleBlip.Remove(); }


            // Tonya and the car are deleted. The truck stays in the world but undriveable until
            // the next job deletes it.
            v.Delete();
            tonya.Delete();
            towTruck.IsDriveable = false;
            cleanedUp = true;
        }
    }
}
