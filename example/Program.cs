// The start: loads the plugin into the stand-in PEAK and plays the game's side.
using System;
using UnityEngine;
using static LocalizedText;

namespace PeakMoreEmotes {
static class Program
{
    /// <summary>
    /// Sets the global CURRENT_LANGUAGE as a side effect, so later GetText calls use whichever
    /// language was asked for last.
    /// </summary>
    static string Name(string id, Language language) { CURRENT_LANGUAGE = language; return GetText(id); }
    static void Main()
    {
        Host.Lay();
        Plugin plugin = Host.Start();
        EmoteWheel wheel = Host.Wheel();
        wheel.InitWheel();
        // Null slots are skipped. Index i falls on page i / 8 + 1, so index 8 is the first entry
        // of page 2.
        for (int i = 0; i < wheel.data.Length; i++) if (wheel.data[i] != null) Console.WriteLine("Page " + (i / 8 + 1) + ": "
          + Name(wheel.data[i].emoteName, Language.ENGLISH) + " / " + Name(wheel.data[i].emoteName, Language.CHINESESIMPLE));
        foreach (float y in new[] { -1f, 1f }) {
            Input.mouseScrollDelta = new Vector2(0, y); wheel.Update();
            Console.WriteLine("Scroll " + y + ": page " + (wheel.page + 1) + " of " + wheel.pages);
        }
        Character scout = Host.Scout(); Animator animator = scout.refs.animator;
        foreach (string id in new[] { "PeakMoreEmotes_default_dance_1", "PeakMoreEmotes_repo_Thriller" }) {
            // Speed and slot are read after a single frame; the loop below then runs the emote
            // until the Emote flag drops.
            Host.Frame(Host.Play(scout, id)); float start = Time.time, speed = animator.speed; string slot = Host.Slot(scout);
            // Turning (-1, 0, 0) by Arm_L's saved rotation gives the arm's direction as the
            // ragdoll saw it.
            Vector3 arm = scout.refs.ragdoll.partList[4].animationRotation * new Vector3(-1, 0, 0);
            while (animator.GetBool("Emote")) Host.Frame(scout);
            Console.WriteLine(string.Format("{0} plays {1} at speed {2}, left upper arm to ({3:0.00}, {4:0.00}); stops {5:0.0}s on, speed {6}",
              id, slot, speed, arm.x, arm.y, Time.time - start, animator.speed));
        }
        UnityEngine.Object.Destroy(plugin.gameObject);
        // The twerk text is fetched after the plugin is destroyed, in the language last set by
        // Name.
        Console.WriteLine("Plugin destroyed: " + GetText("PeakMoreEmotes_twerk_0"));
    }
}
}
