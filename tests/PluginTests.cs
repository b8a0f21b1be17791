using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static LocalizedText.Language;

namespace PeakMoreEmotes {
public sealed class PluginTests : IDisposable
{
    Plugin plugin; readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Moves is static, so each test clears it first; console output goes to log for the message
    /// checks.
    /// </summary>
    public PluginTests() { Plugin.Moves.Clear(); Console.SetOut(log); }
    /// <summary>
    /// The destroyed check makes the second Dispose, which follows the explicit call in the theory,
    /// do nothing.
    /// </summary>
    public void Dispose() { if (plugin) UnityEngine.Object.Destroy(plugin.gameObject); }
    Character Start() { Host.Lay(); plugin = Host.Start(); return Host.Scout(); }

    [Theory, InlineData("", 8, 2), InlineData("TempoVariations = false", 3, 2), InlineData("Enabled = false", 0, 0),
      InlineData("twerk.bundle", 5, 2), InlineData("rig", 8, 0), InlineData("RepoEmotes = false", 8, 0)]
    public void Settings_and_assets_choose_the_entries_and_patches_that_unloading_removes(string change, int dances, int repo)
    {
        // Only changes that contain '=' become settings; "twerk.bundle" and "rig" instead alter
        // the assets after Lay.
        Host.Lay(change.Contains("=") ? change : null);
        var assets = AssetBundle.Contents[Path.Combine(Host.Dir, "repo_emotes.bundle")];
        assets["Shuffling"] = Host.Clip("Shuffling", 1);   // named, but not humanoid
        if (change == "rig") assets.Remove("assets/emotebundle/emote.prefab");
        if (change == "twerk.bundle") File.Delete(Path.Combine(Host.Dir, change));
        plugin = Host.Start();
        // For example, TempoVariations = false gives 3 dance entries, and a missing twerk.bundle
        // takes 8 down to 5.
        Assert.Equal(dances, Plugin.Moves.Count(m => !m.Retarget));
        // Take(repo) expects Male Dance Pose then Thriller, or nothing at all; Shuffling and Floss
        // appear in neither case.
        Assert.Equal(new[] { "Male Dance Pose/舞蹈定格", "Thriller/颤栗舞" }.Take(repo), Plugin.Moves.Where(m => m.Retarget).Select(m => m.En + "/" + m.Zh));
        Assert.Equal(change == "twerk.bundle", log.ToString().Contains("twerk.bundle: Cannot load bundle"));
        Assert.Equal(change == "rig", log.ToString().Contains("Missing source humanoid rig"));
        Assert.Equal(dances > 0, Harmony.HasAnyPatches(Plugin.Id));
        // The explicit Dispose checks that unloading lifts every patch registered under Plugin.Id.
        Dispose(); Assert.False(Harmony.HasAnyPatches(Plugin.Id));
    }
    [Fact]
    public void The_wheel_takes_the_entries_once_names_them_and_turns_pages_with_the_mouse_wheel()
    {
        Start(); EmoteWheel wheel = Host.Wheel();
        wheel.InitWheel(); wheel.InitWheel();
        // Even after two InitWheel calls, the entries appear once after the 8 vanilla slots and
        // are followed by 6 empty ones.
        Assert.Equal(Plugin.Moves.Select(m => m.Data).Concat(new EmoteWheelData[6]), wheel.data.Skip(8));
        // Both Chinese languages give the Chinese name with the ×0.7 tag, while a vanilla id comes
        // back unchanged.
        Assert.Equal(new[] { "扭胯舞 ×0.7", "扭胯舞 ×0.7", "Twerk ×0.7", "Emote_1" }, new[] { CHINESESIMPLE, CHINESETRADITIONAL, ENGLISH, ENGLISH }
          .Select((l, i) => { LocalizedText.CURRENT_LANGUAGE = l; return LocalizedText.GetText(i < 3 ? "PeakMoreEmotes_twerk_1" : "Emote_1"); }));
        Input.mouseScrollDelta = new Vector2(0, -1); wheel.Update(); Assert.Equal(1, wheel.page);
        Input.mouseScrollDelta = new Vector2(0, 1); wheel.Update(); Assert.Equal(0, wheel.page);
    }
    [Fact]
    public void A_tempo_variant_is_refused_while_dead_plays_past_the_games_3_s_to_its_own_end_and_gives_the_slot_back()
    {
        Character scout = Start(); Animator animator = scout.refs.animator;
        scout.data.dead = true; Host.Play(scout, "PeakMoreEmotes_default_dance_1"); Assert.False(animator.GetBool("Emote"));
        scout.data.dead = false; Host.Play(scout, "PeakMoreEmotes_none"); Assert.False(animator.GetBool("Emote"));
        Assert.Equal("Fortnite_Default_Dance", Host.Slot(Host.Play(scout, "PeakMoreEmotes_default_dance_1")));
        // 41 frames is 4.1 s, past the game's 3 s. The 3 s dance at speed 0.7 lasts about 4.29 s,
        // so it is still playing here and has ended by the 43rd frame at 4.3 s.
        for (int i = 0; i < 41; i++) Host.Frame(scout);
        Assert.True(animator.GetBool("Emote")); Assert.Equal(.7f, animator.speed);
        Host.Frame(scout); Host.Frame(scout);
        Assert.False(animator.GetBool("Emote")); Assert.Equal(1f, animator.speed); Assert.Equal(0f, scout.data.overrideIKForSeconds);
        // A vanilla emote gets the game's own clip back in the slot.
        Assert.Equal("A_Scout_Emote_Dance2", Host.Slot(Host.Play(scout, "Emote_1")));
    }
    [Fact]
    public void A_REPO_emote_has_its_icon_plays_Idle3_and_poses_the_ragdoll_in_the_fixed_step()
    {
        Character scout = Host.Play(Start(), "PeakMoreEmotes_repo_Thriller");
        Assert.Equal("A_Scout_Idle3", Host.Slot(scout));
        Color[][] icons = Plugin.Moves.Where(m => m.Retarget).Select(m => m.Data.emoteSprite.texture.GetPixels()).ToArray();
        // The first icon has visible pixels and differs from the second, so each clip draws its
        // own pose.
        Assert.True(icons[0].Any(c => c.a > 0) && !icons[0].SequenceEqual(icons[1]));
        Bodypart arm = scout.refs.ragdoll.partList[4];   // Arm_L
        // Saved outside the fixed step, the arm still holds the rest pose.
        scout.refs.ragdoll.partList.ForEach(p => p.SaveAnimationData()); Assert.Equal(Quaternion.identity, arm.animationRotation);
        Host.Frame(scout);
        // After one frame the arm points along (-1, -1, 0), to three decimals.
        Assert.Equal(1, Vector3.Dot(arm.animationRotation * new Vector3(-1, 0, 0), new Vector3(-1, -1, 0).normalized), 3);
        while (scout.refs.animator.GetBool("Emote")) Host.Frame(scout);
        // Once the emote ends, the retarget has released its rig.
        Assert.False(scout.GetComponent<RepoRetarget>().Active);
    }
}
}
