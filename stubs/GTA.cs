// Stand-in for the game and ScriptHookVDotNet's v2 script host (namespaces GTA, GTA.Math,
// GTA.Native): an in-memory world with the members TonyaJobsV calls, and what the example needs
// to raise Tick and to act as the player. What the game shows is kept in Game.Shown, each line
// led by the game clock; blips and entities are kept in World.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA.Math;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float DistanceTo(Vector3 position)
        {
            float x = X - position.X, y = Y - position.Y, z = Z - position.Z;
            return (float)System.Math.Sqrt(x * x + y * y + z * z);
        }

        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }
}

namespace GTA
{
    public enum BlipSprite { Standard, TowTruck }
    public enum BlipColor { White, Red, Green, Blue, Yellow }
    public enum VehicleSeat { Driver = -1, Passenger = 0 }
    public enum VehicleWindow { FrontLeftWindow, FrontRightWindow, BackLeftWindow }
    public enum InputMode { MouseAndKeyboard, GamePad }
    public enum Control { Context, ScriptPadRight }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        // Nothing really sleeps: the game clock moves on by ms.
        public static void Wait(int ms) { Game.GameTime += ms; }

        // What the script host does every frame.
        public void RaiseTick()
        {
            if (Tick != null) Tick(this, EventArgs.Empty);
        }
    }

    public static class Game
    {
        /// <summary>
        /// Settable here so each test can put in a new Player; in ScriptHookVDotNet Game.Player has
        /// only a getter.
        /// </summary>
        public static Player Player { get; set; } = new Player();
        public static int GameTime { get; set; }
        public static bool IsLoading { get; set; }
        public static InputMode CurrentInputMode { get; set; }
        public static readonly HashSet<Control> HeldControls = new HashSet<Control>();
        public static string HelpText { get; set; }
        public static readonly List<string> Shown = new List<string>();

        /// <summary>
        /// The index argument is ignored here; the game reads the control on that input index.
        /// </summary>
        public static bool IsControlPressed(int index, Control control) { return HeldControls.Contains(control); }

        public static void FadeScreenOut(int time) { Show("screen fades out over " + time + " ms"); }

        public static void FadeScreenIn(int time) { Show("screen fades in over " + time + " ms"); }

        public static void Show(string text) { Shown.Add("[" + GameTime + " ms] " + text); }
    }

    public static class UI
    {
        public static void Notify(string message) { Game.Show("notification: " + message); }

        public static void ShowSubtitle(string message, int duration) { Game.Show("subtitle for " + duration + " ms: " + message); }
    }

    public class Player
    {
        /// <summary>
        /// Always this one ped, made outside World.Entities; in the game Character gives whichever
        /// ped the player controls now.
        /// </summary>
        public Ped Character { get; } = new Ped(new Model(0), new Vector3());
        public int Money { get; set; }
    }

    public class Model
    {
        public Model(int hash) { Hash = hash; }

        public Model(string name)
        {
            // The game's model hash: Jenkins' one-at-a-time hash of the lower-case name.
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            Hash = (int)hash;
            Name = name;
        }

        public int Hash { get; private set; }
        public string Name { get; private set; }

        public static implicit operator Model(string name) { return new Model(name); }

        public override string ToString() { return Name ?? Hash.ToString(); }
    }

    public abstract class Entity
    {
        static int lastHandle;

        protected Entity(Model model, Vector3 position)
        {
            Handle = ++lastHandle;
            Model = model;
            Position = position;
        }

        public int Handle { get; private set; }
        public Model Model { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Rotation { get; set; }
        public bool IsDead { get; set; }

        public void Delete() { World.Entities.Remove(this); }

        public Blip AddBlip() { return World.Add(new Blip(this, Position)); }
    }

    public class Ped : Entity
    {
        public Ped(Model model, Vector3 position) : base(model, position) { }

        public int RelationshipGroup { get; set; }
        public Vehicle CurrentVehicle { get; set; }
        public VehicleSeat Seat { get; private set; }

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            Seat = seat;
            Position = vehicle.Position;
        }

        public override string ToString()
        {
            return "#" + Handle + " ped " + Model + (CurrentVehicle != null ? " in the " + Seat + " seat of #" + CurrentVehicle.Handle : " at " + Position)
                + (IsDead ? ", dead" : "");
        }
    }

    public class Vehicle : Entity
    {
        public Vehicle(Model model, Vector3 position) : base(model, position) { }

        public bool IsDriveable { get; set; } = true;
        public VehicleWindow? SmashedWindow { get; private set; }
        // The vehicle that this tow truck's crane holds.
        public Vehicle TowedVehicle { get; set; }

        public void SmashWindow(VehicleWindow window) { SmashedWindow = window; }

        public override string ToString()
        {
            return "#" + Handle + " vehicle " + Model + " at " + Position + ", rotation " + Rotation + (IsDriveable ? "" : ", not driveable")
                + (SmashedWindow != null ? ", " + SmashedWindow + " smashed" : "") + (TowedVehicle != null ? ", towing #" + TowedVehicle.Handle : "") + (IsDead ? ", dead" : "");
        }
    }

    public class Blip
    {
        readonly Entity entity;
        readonly Vector3 position;

        internal Blip(Entity entity, Vector3 position)
        {
            this.entity = entity;
            this.position = position;
        }

        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name { get; set; }
        public bool IsShortRange { get; set; }
        public bool ShowRoute { get; set; }
        public Vector3 Position { get { return entity != null ? entity.Position : position; } }

        public void Remove() { World.Blips.Remove(this); }

        public override string ToString()
        {
            return "blip " + Sprite + " " + Color + (Name != null ? " \"" + Name + "\"" : "") + (IsShortRange ? ", short range" : "")
                + (ShowRoute ? ", route" : "") + (entity != null ? " on #" + entity.Handle : " at " + Position);
        }
    }

    public static class World
    {
        public static readonly List<Entity> Entities = new List<Entity>();
        public static readonly List<Blip> Blips = new List<Blip>();
        public static bool IsPlayerSwitchInProgress { get; set; }
        public static bool IsMinigameInProgress { get; set; }

        public static Ped CreatePed(Model model, Vector3 position) { return Add(new Ped(model, position)); }

        public static Vehicle CreateVehicle(Model model, Vector3 position) { return Add(new Vehicle(model, position)); }

        public static Blip CreateBlip(Vector3 position) { return Add(new Blip(null, position)); }

        static T Add<T>(T entity) where T : Entity
        {
            Entities.Add(entity);
            return entity;
        }

        internal static Blip Add(Blip blip)
        {
            Blips.Add(blip);
            return blip;
        }
    }
}

namespace GTA.Native
{
    public enum Hash
    {
        _SET_NOTIFICATION_TEXT_ENTRY, _SET_NOTIFICATION_MESSAGE, _DRAW_NOTIFICATION, _SET_TEXT_COMPONENT_FORMAT,
        _ADD_TEXT_COMPONENT_STRING3, _DISPLAY_HELP_TEXT_FROM_STRING_LABEL, CLEAR_ALL_HELP_MESSAGES,
        IS_VEHICLE_ATTACHED_TO_TOW_TRUCK, IS_PLAYER_SWITCH_IN_PROGRESS, IS_MINIGAME_IN_PROGRESS, DOES_SCRIPT_EXIST
    }

    public static class Function
    {
        static string text;
        static object[] message;

        public static void Call(Hash hash, params object[] arguments) { Call<object>(hash, arguments); }

        /// <summary>
        /// Hashes with no case here run nothing and give default(T), such as null, false or 0,
        /// where the game would call the native.
        /// </summary>
        public static T Call<T>(Hash hash, params object[] arguments)
        {
            object result = null;
            switch (hash)
            {
                case Hash._SET_NOTIFICATION_TEXT_ENTRY:
                case Hash._SET_TEXT_COMPONENT_FORMAT:
                    text = "";
                    break;
                case Hash._ADD_TEXT_COMPONENT_STRING3:
                    text += arguments[0];
                    break;
                case Hash._SET_NOTIFICATION_MESSAGE:
                    // Picture, picture, flash, icon type, sender, subject.
                    message = arguments;
                    break;
                case Hash._DRAW_NOTIFICATION:
                    Game.Show("notification " + message[0] + " " + message[4] + " / " + message[5] + ": " + text);
                    break;
                case Hash._DISPLAY_HELP_TEXT_FROM_STRING_LABEL:
                    Game.HelpText = text;
                    Game.Show("help text: " + text);
                    break;
                case Hash.CLEAR_ALL_HELP_MESSAGES:
                    if (Game.HelpText != null) Game.Show("help text cleared");
                    Game.HelpText = null;
                    break;
                case Hash.IS_VEHICLE_ATTACHED_TO_TOW_TRUCK:
                    result = ((Vehicle)arguments[0]).TowedVehicle == arguments[1];
                    break;
                case Hash.IS_PLAYER_SWITCH_IN_PROGRESS:
                    result = World.IsPlayerSwitchInProgress;
                    break;
                case Hash.IS_MINIGAME_IN_PROGRESS:
                    result = World.IsMinigameInProgress;
                    break;
                case Hash.DOES_SCRIPT_EXIST:
                    // No script runs in this world beside the one loaded.
                    result = false;
                    break;
            }
            return result == null ? default(T) : (T)result;
        }
    }
}
