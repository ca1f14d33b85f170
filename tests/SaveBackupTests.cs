/*
 * Drives the mod as a host would and checks the backups it leaves in the SaveBackup folder of a
 * temporary game folder. The static constructor loads the mod once, so every test shares its
 * static settings, its patches and that folder, and each test begins with Start to reset them.
 * Saves go through MainManager.Save, window input goes through the GUILayout stub's Clicked and
 * Slider, and Copies reads what was backed up.
 */
using System.IO;
using System.Linq;
using SaveBackupMod;
using UnityEngine;
using XiaWorld;
using Xunit;
using static UnityModManagerNet.UnityModManager;

public class SaveBackupTests
{
    /// <summary>
    /// Settings.xml is written under this temporary Path, apart from the game folder.
    /// </summary>
    static readonly ModEntry entry = new ModEntry { Info = new ModInfo { Id = "SaveBackupMod" }, Path = Directory.CreateTempSubdirectory().FullName };
    const string backups = "SaveBackup";

    // The host's part, once: the game folder made current, then Load; Start turns the mod on.
    static SaveBackupTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Directory.CreateDirectory("saves");
        MainMod.Load(entry);
    }

    static void Start()
    {
        if (Directory.Exists(backups)) Directory.Delete(backups, true);
        File.WriteAllText("saves/a.save", "earlier");
        File.WriteAllText("saves/GlobalData.gsave", "global");
        GameWatch.Instance.LoadFile = "a";
        MainMod.settings.AutoSaveBackup = true;
        MainMod.settings.MaxSaveCount = 3;
        entry.OnToggle(entry, true);
    }

    /// <summary>
    /// Matches the name plus a dot and any suffix, so "a.save" finds "a.save.1" and "*" finds every
    /// dotted file; if the folder does not exist yet, the result is empty.
    /// </summary>
    static string[] Copies(string prefix) =>
        Directory.Exists(backups) ? Directory.GetFiles(backups, prefix + ".*").Order().ToArray() : new string[0];

    static void Draw(string clicked = null, float? slider = null)
    {
        GUILayout.Drawn.Clear();
        GUILayout.Clicked = clicked;
        GUILayout.Slider = slider;
        entry.OnGUI(entry);
    }

    [Fact]
    public void GameSaveCopiesTheEarlierFiles()
    {
        Start();
        // The game stub overwrites a.save with new text, so a copy reading "earlier" shows that
        // the copy was made before the write.
        new MainManager().Save();
        Assert.Equal("earlier", File.ReadAllText(Copies("a.save").Single()));
        Assert.Equal("global", File.ReadAllText(Copies("GlobalData.gsave").Single()));
        Assert.NotEqual("earlier", File.ReadAllText("saves/a.save"));
        File.Delete("saves/a.save");
        new MainManager().Save();
        Assert.True(File.Exists("saves/a.save"));
    }

    [Fact]
    public void PruningKeepsTheNewestOfEachAndLeavesOtherFiles()
    {
        Start();
        Directory.CreateDirectory(backups);
        // A copy of another save and an unrelated file, which pruning must keep.
        File.WriteAllText(backups + "/b.save.1", "");
        File.WriteAllText(backups + "/notes.txt", "");
        MainMod.settings.MaxSaveCount = 2;
        var earlier = new string[4];
        for (int i = 0; i < 4; i++)
        {
            earlier[i] = File.ReadAllText("saves/a.save");
            new MainManager().Save();
        }
        // Of four saves with a limit of two, the copies from the third and fourth saves remain,
        // and name order is age order.
        Assert.Equal(earlier.Skip(2), Copies("a.save").Select(File.ReadAllText));
        Assert.Equal(Copies("a.save").Select(Path.GetExtension), Copies("GlobalData.gsave").Select(Path.GetExtension));

        // A limit of zero removes every a.save and GlobalData copy, including the one this save
        // makes.
        MainMod.settings.MaxSaveCount = 0;
        new MainManager().Save();
        Assert.Equal(new[] { backups + "/b.save.1", backups + "/notes.txt" }, Copies("*"));
    }

    [Fact]
    public void ButtonBacksUpWithAutoBackupOff()
    {
        Start();
        MainMod.settings.AutoSaveBackup = false;
        Draw("立即备份");
        Assert.Single(Copies("a.save"));
        Assert.Single(Copies("GlobalData.gsave"));
    }

    [Fact]
    public void NothingIsCopiedWhenOffAutoBackupOffOrNoSaveLoaded()
    {
        Start();
        entry.OnToggle(entry, false);
        new MainManager().Save();
        Draw("立即备份");
        entry.OnToggle(entry, true);
        MainMod.settings.AutoSaveBackup = false;
        new MainManager().Save();
        MainMod.settings.AutoSaveBackup = true;
        GameWatch.Instance.LoadFile = null;
        new MainManager().Save();
        Draw("立即备份");
        Assert.Contains("未使用", GUILayout.Drawn);
        Assert.Empty(Copies("*"));
    }

    [Fact]
    public void WindowChangesSettingsThatAreKeptBetweenLoads()
    {
        Start();
        Draw("游戏存档时自动备份");
        Assert.Contains("a", GUILayout.Drawn);
        // Dragging to 12.7 stores 12, so the value is cut, not rounded.
        Draw(slider: 12.7f);
        Assert.False(MainMod.settings.AutoSaveBackup);
        Assert.Equal(12, MainMod.settings.MaxSaveCount);
        entry.OnSaveGUI(entry);
        // Changed only in memory, so the reload below must read 12 back from Settings.xml.
        MainMod.settings.MaxSaveCount = 3;
        // The next run starts with the game unpatched, then loads the mod.
        new HarmonyLib.Harmony("SaveBackupMod").UnpatchAll("SaveBackupMod");
        MainMod.Load(entry);
        Assert.False(MainMod.settings.AutoSaveBackup);
        Assert.Equal(12, MainMod.settings.MaxSaveCount);
    }
}
