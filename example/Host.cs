// The host: BepInEx loading PeakMoreEmotes into the stand-in PEAK, with blank placeholder art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace PeakMoreEmotes {
public static class Host
{
    /// <summary>
    /// This is the temp folder made by Lay. The bundles, the config file and the plugin's Location
    /// all point into it, and each call to Lay replaces it.
    /// </summary>
    public static string Dir;
    // Bones of the scout and the REPO rig: parent, offset (x, y) in tenths.
    static readonly int[] Up = { -1, 0, 1, 2, 2, 4, 5, 2, 7, 8, 0, 10, 11, 0, 13, 14 };
    /// <summary>
    /// For example, bone 4 (Arm_L, or LeftUpperArm on the other rig) hangs under bone 2 at At[8],
    /// At[9] = (-2, 2), which is (-0.2, 0.2). Its child, bone 5, lies a further 0.3 along -x.
    /// </summary>
    static readonly int[] At = { 0, 10, 0, 2, 0, 2, 0, 3, -2, 2, -3, 0, -2, 0, 2, 2, 3, 0, 2, 0, -1, 0, 0, -4, 0, -4, 1, 0, 0, -4, 0, -4 };
    static GameObject Body(string name, string[] bones)
    {
        var root = new GameObject(name); root.AddComponent<Animator>();
        Transform[] t = bones.Select(n => new GameObject(n).transform).ToArray();
        // All transforms exist before this loop, so any index in Up can serve as a parent. The
        // bones array may hold at most 16 names, the length of Up.
        for (int i = 0; i < t.Length; i++) { t[i].parent = Up[i] < 0 ? root.transform : t[Up[i]]; t[i].localPosition = new Vector3(At[2 * i], At[2 * i + 1], 0) * .1f; }
        return root;
    }
    // A humanoid clip when it turns a bone from (x, 0) to (x, y).
    public static AnimationClip Clip(string name, float length, string bone = null, float x = 0, float y = 0)
    {
        var clip = new AnimationClip { name = name, length = length, isHumanMotion = bone != null };
        // The rotation ignores the sample time, so the clip holds one pose. With x = -1 and y = -1
        // it turns (-1, 0, 0) onto (-1, -1, 0), which is 45 degrees.
        if (bone != null) clip.bones[bone] = t => Quaternion.FromToRotation(new Vector3(x, 0, 0), new Vector3(x, y, 0));
        return clip;
    }
    static void Give(string file, params object[] assets)
    {
        string path = Path.Combine(Dir, file); File.Create(path).Close();
        var contents = AssetBundle.Contents[path] = new Dictionary<string, UnityEngine.Object>();
        // Arguments alternate between asset name and object, so an odd count throws when reading i
        // + 1.
        for (int i = 0; i < assets.Length; i += 2) contents[(string)assets[i]] = (UnityEngine.Object)assets[i + 1];
    }
    public static void Lay(string settings = null)
    {
        Dir = Directory.CreateTempSubdirectory("PeakMoreEmotes").FullName;
        var icon = new Texture2D(64, 64);
        Give("default_dance.bundle", "Assets/Fortnite_Default_Dance.anim", Clip("Fortnite_Default_Dance", 3), "Assets/default_dance_icon.png", icon);
        Give("twerk.bundle", "Assets/Twerk.anim", Clip("Twerk", 2), "Assets/Twerk.png", icon);
        Give("middle_finger.bundle", "Assets/Middle_Finger.anim", Clip("Middle_Finger", 1.5f), "Assets/middle_finger.png", icon);
        Give("repo_emotes.bundle", "assets/emotebundle/emote.prefab", Body("Emote", Enum.GetNames(typeof(HumanBodyBones))),
          "Thriller", Clip("Thriller", 4, "LeftUpperArm", -1, -1), "Male Dance Pose", Clip("Male Dance Pose", 0, "RightUpperArm", 1, 1),
          "Floss", Clip("Floss", 2, "Head", 1, 1));
        if (settings != null) File.WriteAllText(Path.Combine(Dir, Plugin.Id + ".cfg"), "[General]\n" + settings);
        // BaseUnityPlugin's constructor looks up PluginInfos by the plugin's GUID and reads
        // <GUID>.cfg from Paths.ConfigPath, so Lay must run before Start.
        Chainloader.PluginInfos[Plugin.Id] = new PluginInfo { Location = Path.Combine(Dir, "PeakMoreEmotes.dll") };
        Paths.ConfigPath = Dir;
    }
    /// <summary>
    /// AddComponent constructs the plugin, which runs the BaseUnityPlugin constructor, and then
    /// sends Awake.
    /// </summary>
    public static Plugin Start() { return new GameObject("BepInEx_Manager").AddComponent<Plugin>(); }
    public static EmoteWheel Wheel()
    {
        var wheel = new GameObject("EmoteWheel").AddComponent<EmoteWheel>();
        // Eight vanilla entries, Emote_1 to Emote_8, fill exactly one page.
        wheel.data = Enumerable.Range(1, 8).Select(i => new EmoteWheelData { emoteName = "Emote_" + i }).ToArray();
        return wheel;
    }
    public static Character Scout()
    {
        GameObject g = Body("Scout", "Hip Mid Torso Head Arm_L Elbow_L Hand_L Arm_R Elbow_R Hand_R Leg_L Knee_L Foot_L Leg_R Knee_R Foot_R".Split(' '));
        var scout = g.AddComponent<Character>();
        (scout.refs.animator = g.GetComponent<Animator>()).runtimeAnimatorController
          = new RuntimeAnimatorController { animationClips = new[] { Clip("A_Scout_Emote_Dance2", 3), Clip("A_Scout_Idle3", 4) } };
        // Skip(1) drops the root. The depth-first order then runs Hip, Mid, Torso, Head, Arm_L and
        // so on, so partList[4] is the left upper arm.
        foreach (Transform t in g.transform.GetComponentsInChildren<Transform>().Skip(1))
            scout.refs.ragdoll.partList.Add(t.gameObject.AddComponent<Bodypart>());
        // This is added last because its Awake fetches the Character added above.
        g.AddComponent<CharacterAnimations>();
        return scout;
    }
    public static Character Play(Character scout, string id) { scout.GetComponent<CharacterAnimations>().RPCA_PlayRemove(id); return scout; }
    /// <summary>
    /// The cast throws unless the animator's controller has been replaced by an
    /// AnimatorOverrideController. The method returns the name of the clip now sitting in the
    /// Dance2 slot.
    /// </summary>
    public static string Slot(Character scout)
    { return ((AnimatorOverrideController)scout.refs.animator.runtimeAnimatorController)["A_Scout_Emote_Dance2"].name; }
    // One frame: the fixed step, where parts save their pose, then Update.
    public static void Frame(Character scout)
    {
        // Each call advances 0.1 s. inFixedTimeStep is true only while the parts save their pose,
        // and Update runs afterwards.
        Time.deltaTime = .1f; Time.time += .1f; Time.inFixedTimeStep = true;
        foreach (Bodypart part in scout.refs.ragdoll.partList) part.SaveAnimationData();
        Time.inFixedTimeStep = false;
        scout.GetComponent<CharacterAnimations>().Update();
    }
}
}
