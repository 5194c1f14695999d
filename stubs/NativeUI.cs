// Stand-in for NativeUI: keeps the big mission-passed message as shown, in Game.Shown.
using GTA;

namespace NativeUI
{
    public class BigMessageHandler
    {
        public void ShowMissionPassedMessage(string msg, int time = 5000)
        {
            Game.Show("mission passed message for " + time + " ms: " + msg);
        }
    }

    public static class BigMessageThread
    {
        public static BigMessageHandler MessageInstance = new BigMessageHandler();
    }
}
