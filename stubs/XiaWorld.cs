// Stand-in for the game: the loaded save's name, the game's save call and its file locator.
using System;
using System.IO;

namespace XiaWorld
{
    public class GameWatch
    {
        public static GameWatch Instance = new GameWatch();
        public string LoadFile;
    }

    public class MainManager
    {
        public void Save(bool auto = false, string filename = null, bool bug = false, bool txt = false)
        {
            if (string.IsNullOrEmpty(GameWatch.Instance.LoadFile)) return;
            File.WriteAllText(GFileUtil.LocateFile("/saves/" + GameWatch.Instance.LoadFile + ".save"), "saved at " + DateTime.Now.Ticks);
        }
    }

    public static class GFileUtil
    {
        // The current folder stands for the game's folder.
        public static string LocateFile(string path)
        {
            return Path.Combine(Directory.GetCurrentDirectory(), path.TrimStart('/'));
        }
    }
}
