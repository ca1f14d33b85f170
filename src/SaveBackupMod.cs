/*
 * Keeps timestamped copies of the current game save and the shared GlobalData file in a backup
 * folder, and prunes old copies. Load reads the settings, wires the mod manager callbacks and
 * applies the Harmony patches in this assembly, so the prefix on MainManager.Save runs before each
 * game save. Both that prefix and the settings-window button lead to MainManager_Patch.SaveBackup.
 * It copies the two files with the current tick count appended, then calls DeleteOldSave. The
 * static settings, enable and logger fields are shared by all of these and are set in Load and
 * OnToggle, so Load must run before any save or GUI call.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Harmony12;
using UnityEngine;
using UnityModManagerNet;
using XiaWorld;
using static UnityModManagerNet.UnityModManager;

namespace SaveBackupMod
{
    /// <summary>
    /// Persisted by the mod manager. MaxSaveCount caps the backups kept for each file kind, and
    /// AutoSaveBackup governs only the save-time prefix.
    /// </summary>
    public class Settings : ModSettings
    {
        public int MaxSaveCount = 3;
        public bool AutoSaveBackup = true;
        public string r;
        public override void Save(ModEntry modEntry)
        {
            UnityModManager.ModSettings.Save(this, modEntry);
        }
    }

    public class MainMod
    {
        public static Settings settings;
        public static bool enable;
        public static ModEntry.ModLogger logger;
        /// <summary>
        /// PatchAll scans this assembly for HarmonyPatch attributes, which picks up the nested
        /// MainManager_Patch.
        /// </summary>
        public static bool Load(UnityModManager.ModEntry modEntry)
        {
            settings = Settings.Load<Settings>(modEntry);
            logger = modEntry.Logger;
            modEntry.OnGUI = OnGUI;
            modEntry.OnToggle = OnToggle;
            modEntry.OnSaveGUI = OnSaveGUI;
            HarmonyInstance.Create(modEntry.Info.Id).PatchAll(Assembly.GetExecutingAssembly());
            return true;
        }

        static void OnSaveGUI(UnityModManager.ModEntry modEntry)
        {
            settings.Save(modEntry);
        }

        /// <summary>
        /// Every toggle is accepted, and enable gates both the manual and the automatic backup
        /// paths.
        /// </summary>
        static bool OnToggle(UnityModManager.ModEntry modEntry, bool value)
        {
            enable = value;
            return true;
        }

        static void OnGUI(UnityModManager.ModEntry modEntry)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("当前使用存档:");
            GUILayout.Space(30f);
            GUILayout.Label(string.IsNullOrEmpty(GameWatch.Instance.LoadFile) ? "未使用" : GameWatch.Instance.LoadFile);
            GUILayout.Space(30f);
            settings.AutoSaveBackup = GUILayout.Toggle(settings.AutoSaveBackup, "游戏存档时自动备份");
            GUILayout.Space(30f);
            GUILayout.Label("备份保存:" + settings.MaxSaveCount + "份");
            // The cast truncates the float, so the count ranges from 0 to 30. At 0, the next trim
            // deletes every backup, including the one just written.
            settings.MaxSaveCount = (int)GUILayout.HorizontalSlider(settings.MaxSaveCount, 0, 30, GUILayout.Width(300));
            GUILayout.Space(30f);
            if (GUILayout.Button("立即备份"))
            {
                SaveBackup();
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Manual path from the button. Unlike the prefix, it ignores AutoSaveBackup; it still does
        /// nothing when disabled or when no save has been loaded.
        /// </summary>
        public static void SaveBackup()
        {
            if (enable == false)
            {
                return;
            }
            if (string.IsNullOrEmpty(GameWatch.Instance.LoadFile))
            {
                return;
            }
            MainManager_Patch.SaveBackup();
        }

        [HarmonyPatch(typeof(MainManager), "Save")]
        public static class MainManager_Patch
        {
            /// <summary>
            /// Computed once when the nested class is first used, so bpath stays fixed for the
            /// session.
            /// </summary>
            public static string spath = GFileUtil.LocateFile("/saves/");
            public static string bpath = GFileUtil.LocateFile("/SaveBackup/");
            public static string saveextension = ".save";
            
            public static string gsaveextension = ".gsave";
            public static string gfname = "GlobalData";

            /// <summary>
            /// Every branch returns true, so the game's own Save always runs after this prefix; the
            /// backup is only a side effect.
            /// </summary>
            [HarmonyPrefix]
            public static bool Save(bool auto = false, string filename = null, bool bug = false, bool txt = false)
            {
                if (enable == false || !settings.AutoSaveBackup)
                {
                    return true;
                }

                if (string.IsNullOrEmpty(GameWatch.Instance.LoadFile))
                {
                    return true;
                }
                SaveBackup();
                return true;
            }

            public static void SaveBackup()
            {
                string loadFile = GameWatch.Instance.LoadFile;
                string spFullPath = GFileUtil.LocateFile("/saves/" + loadFile);
                string gDataFullPath = GFileUtil.LocateFile("/saves/" + gfname);

                string bpFullPath = bpath + loadFile;
                string bgDataFullPath = bpath + gfname;

                logger.Log("开始保存了");

                // Appending the ticks as a final extension gives names like "name.save.<ticks>",
                // which DeleteOldSave parses back. Ticks grow over time, so sorting them puts the
                // oldest backup first.
                string time = "." + DateTime.Now.Ticks;
                string save = bpFullPath + saveextension + time;
                string gsave = bgDataFullPath + gsaveextension + time;

                if (!Directory.Exists(bpath))
                {
                    Directory.CreateDirectory(bpath);
                }
                // The save is copied before the game writes it, so the backup holds the previous
                // on-disk state. Overwrite is on in case two backups share a tick.
                // A missing or locked file skips the backup; the game's own save still goes on.
                try
                {
                    File.Copy(spFullPath + saveextension,save, true);
                    File.Copy(gDataFullPath + gsaveextension, gsave, true);
                }
                catch (IOException e)
                {
                    logger.Log(e.Message);
                    return;
                }
                DeleteOldSave();
            }

            /// <summary>
            /// Trims backups of the current save and of GlobalData separately, each to
            /// MaxSaveCount. Stripping the last extension from "name.save.&lt;ticks&gt;" leaves
            /// "name.save" for matching, and the stripped extension minus its dot gives the ticks.
            /// Files whose suffix is not a number are skipped and never deleted.
            /// </summary>
            public static void DeleteOldSave()
            {
                var files = Directory.GetFiles(bpath);
                var saves = new Dictionary<long, string>();
                var gsaves = new Dictionary<long, string>();
                foreach (var file in files)
                {
                    var fileInfo = new FileInfo(file);
                    // Matching uses the currently loaded file name, so backups of other saves in
                    // the same folder are left alone.
                    if (Path.GetFileNameWithoutExtension(fileInfo.Name) == GameWatch.Instance.LoadFile + saveextension)
                    {
                        if (long.TryParse(fileInfo.Extension.Remove(0,1), out var ticks))
                        {
                            saves.Add(ticks, file);
                        }
                    }
                    else if (Path.GetFileNameWithoutExtension(fileInfo.Name) == gfname + gsaveextension)
                    {
                        if (long.TryParse(fileInfo.Extension.Remove(0,1), out var ticks))
                        {
                            gsaves.Add(ticks, file);
                        }
                    }
                }
                var saveks = saves.Keys.ToList();
                saveks.Sort();
                // Example: with MaxSaveCount 3 and ticks 100, 200, 300, 400 sorted ascending, only
                // 100 is deleted, leaving the three newest.
                while (saveks.Count > settings.MaxSaveCount)
                {
                    var ticks = saveks.First();
                    saveks.Remove(ticks);
                    File.Delete(saves[ticks]);
                }
                var gsaveks = gsaves.Keys.ToList();
                gsaveks.Sort();
                while (gsaveks.Count > settings.MaxSaveCount)
                {
                    var ticks = gsaveks.First();
                    gsaveks.Remove(ticks);
                    File.Delete(gsaves[ticks]);
                }
            }

        }

    }
}
