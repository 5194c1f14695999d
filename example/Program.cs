// Does the script host's part: run from a game folder whose scripts/ holds this program,
// TonyaJobsV.dll and the stand-ins, it creates TonyaJobsV, then reads one player action a line
// from standard input, applies it to the stand-in world, raises Tick once and prints what the
// game shows that changed, each line led by the game clock.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;

class Program
{
    /// <summary>
    /// Loops until standard input ends; an unknown action is reported and raises no tick, so the
    /// game clock and the world stay as they were.
    /// </summary>
    static void Main()
    {
        TonyaJobsV script = new TonyaJobsV();
        // Last printed text of each entity and blip, keyed by the object itself; an object whose
        // ToString differs from its entry is printed again as changed.
        Dictionary<object, string> shown = new Dictionary<object, string>();
        // Count of Game.Shown lines already printed, so each line is printed once.
        int printedLines = 0;
        int money = Game.Player.Money;
        string line;

        while ((line = Console.ReadLine()) != null)
        {
            if (!Act(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
            {
                Console.WriteLine("unknown action: " + line);
                continue;
            }
            script.RaiseTick();
            // Held controls and the switch flag last for one tick only, so a press acts on just
            // the frame that follows it.
            Game.HeldControls.Clear();
            World.IsPlayerSwitchInProgress = false;

            for (; printedLines < Game.Shown.Count; printedLines++)
            {
                Console.WriteLine(Game.Shown[printedLines]);
            }
            // Read after the tick, so any Wait inside the tick shows in this stamp.
            string clock = "[" + Game.GameTime + " ms] ";
            List<object> things = World.Entities.Cast<object>().Concat(World.Blips).ToList();
            foreach (object thing in things.Where(t => !shown.ContainsKey(t) || shown[t] != t.ToString()))
            {
                Console.WriteLine(clock + (shown.ContainsKey(thing) ? "now " : "new ") + thing);
                shown[thing] = thing.ToString();
            }
            // ToList takes the gone keys first, since removing from shown while Except still reads
            // its keys would change the dictionary during enumeration.
            foreach (object thing in shown.Keys.Except(things).ToList())
            {
                Console.WriteLine(clock + "gone " + shown[thing]);
                shown.Remove(thing);
            }
            if (Game.Player.Money != money)
            {
                money = Game.Player.Money;
                Console.WriteLine(clock + "money " + money);
            }
        }
    }

    static bool Act(string[] words)
    {
        Ped player = Game.Player.Character;
        Vehicle truck = player.CurrentVehicle;
        // A blank line maps to the empty word and just raises a tick.
        switch (words.Length == 0 ? "" : words[0])
        {
            case "":
                return true;
            case "model":
                player.Model = new Model(int.Parse(words[1]));
                return true;
            case "goto":
                // The truck and any car it tows move with the player, so a tow stays hooked after
                // a jump.
                Vector3 position = new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
                player.Position = position;
                if (truck != null)
                {
                    truck.Position = position;
                    if (truck.TowedVehicle != null) truck.TowedVehicle.Position = position;
                }
                return true;
            case "input":
                Game.CurrentInputMode = (InputMode)Enum.Parse(typeof(InputMode), words[1]);
                return true;
            case "press":
                Game.HeldControls.Add((GTA.Control)Enum.Parse(typeof(GTA.Control), words[1]));
                return true;
            case "enter":
                // Nothing happens when no vehicle is within 10 m.
                Vehicle vehicle = Nearest(player.Position, null);
                if (vehicle != null) player.SetIntoVehicle(vehicle, VehicleSeat.Driver);
                return true;
            case "exit":
                player.CurrentVehicle = null;
                return true;
            case "attach":
                // Leaves out the truck itself; with no other vehicle near, this sets null and so
                // detaches.
                if (truck != null) truck.TowedVehicle = Nearest(truck.Position, truck);
                return true;
            case "detach":
                if (truck != null) truck.TowedVehicle = null;
                return true;
            case "kill":
                // Model.ToString gives the name, or the hash as digits for a model made from a
                // number, so either can pick the first matching entity.
                Entity entity = words[1] == "player" ? player : World.Entities.FirstOrDefault(e => e.Model.ToString() == words[1]);
                if (entity != null) entity.IsDead = true;
                return true;
            case "switch":
                World.IsPlayerSwitchInProgress = true;
                return true;
        }
        return false;
    }

    // The nearest vehicle within 10 m, other than the one left out.
    static Vehicle Nearest(Vector3 position, Vehicle leftOut)
    {
        // OrderBy is stable, so equally distant vehicles keep World.Entities order.
        return World.Entities.OfType<Vehicle>().Where(v => v != leftOut && v.Position.DistanceTo(position) < 10f)
            .OrderBy(v => v.Position.DistanceTo(position)).FirstOrDefault();
    }
}
