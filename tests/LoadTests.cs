/*
 * Checks what start-up leaves behind: the config written with default keys and widths, the sound
 * folder created under the config directory, the load message logged, and a boss warning drawn
 * once a boss is set.
 */
using System.IO;
using Xunit;

public class LoadTests : Play
{
    [Fact]
    public void Awake_binds_writes_the_config_creates_the_sound_folder_patches_and_logs()
    {
        foreach (string line in new[] { "[Compass]", "SettingsKey = F8", "Width = 560", "PlaceKey = B", "Range = 12", "ToggleKey = F3", "KeybindsMenuKey = F9" })
            Assert.Contains(line, Cfg);
        Assert.True(Directory.Exists(Path.Combine(ConfigDir, "HUDAddons")));
        Assert.Contains("HUD Addons v1.2.1 loaded. F8 = settings.", Log.ToString());
        S.BossUI.SetBoss(S.Alice.gameObject.AddComponent<Mob>());
        Frames();
        Assert.True(Shows("WARNING · BOSS APPROACHING"));
    }
}
