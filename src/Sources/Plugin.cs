/*
 * Loads extra animation clips from asset bundles beside the plugin file, wraps each in an
 * EmoteWheelData entry, and uses Harmony patches to append them to the emote wheel, give them
 * display names and play them. Playback swaps a character's animator to an
 * AnimatorOverrideController whose Slot clip is replaced by the chosen clip, then renames the
 * request to Slot so the game's own emote call runs it. Per-character Playback state lives in
 * Playing; TimingPatch ends a move once its Duration passes or the character can no longer emote,
 * and Stop undoes speed and IK changes. Moves must be filled in Awake before patching, since each
 * wheel is extended once with whatever Moves then holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Playables;

namespace PeakMoreEmotes {
[BepInPlugin(Id, "PEAK 更多动作", "1.1.2")]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Id = "local.peak.moreemotes";
    internal const string Prefix = "PeakMoreEmotes_";
    internal const string Slot = "A_Scout_Emote_Dance2";
    internal static Plugin Instance;
    internal sealed class Move
    {
        public EmoteWheelData Data; public AnimationClip Clip;
        public float Speed;
        public float Duration {
          // Clips shorter than 0.1s count as 5 seconds; otherwise the length is scaled by speed,
          // e.g. a 2s clip at 0.7 lasts about 2.86s and at 1.7 about 1.18s.
          get { return Clip.length < 0.1f ? 5f : Clip.length / Speed; }
        }
        public string Zh, En; public bool Retarget;
    }
    internal sealed class Playback
    {
        public Move Move; public AnimatorOverrideController Controller;
        public RuntimeAnimatorController Base; public AnimationClip Original;
        /// <summary>
        /// PreviousSpeed and PreviousIK are captured when a move starts so Stop can put the
        /// animator speed and IK override back.
        /// </summary>
        public float Started, PreviousSpeed, PreviousIK;
    }
    internal static readonly List<Move> Moves = new List<Move>();
    /// <summary>
    /// Keys are held weakly, so entries disappear with their CharacterAnimations or EmoteWheel;
    /// Wheels only marks wheels that Extend has already grown.
    /// </summary>
    internal static readonly ConditionalWeakTable<CharacterAnimations, Playback> Playing
      = new ConditionalWeakTable<CharacterAnimations, Playback>();
    internal static readonly ConditionalWeakTable<EmoteWheel, object> Wheels
      = new ConditionalWeakTable<EmoteWheel, object>();
    /// <summary>
    /// These refs read and write private CharacterAnimations fields by name.
    /// </summary>
    internal static readonly AccessTools.FieldRef<CharacterAnimations, Character>
      CharacterRef = AccessTools.FieldRefAccess<CharacterAnimations, Character>("character");
    internal static readonly AccessTools.FieldRef<CharacterAnimations, bool>
      Emoting = AccessTools.FieldRefAccess<CharacterAnimations, bool>("emoting");
    internal static readonly AccessTools.FieldRef<CharacterAnimations, float>
      SinceStart = AccessTools.FieldRefAccess<CharacterAnimations, float>("sinceEmoteStart");
    Harmony harmony;
    readonly List<AssetBundle> bundles = new List<AssetBundle>();
    ConfigEntry<bool> modEnabled, variations;

    void Awake()
    {
        Instance = this;
        modEnabled = Config.Bind("General", "Enabled", true,
          "启用更多动作（修改后重启游戏）。");
        variations = Config.Bind("General", "TempoVariations", true,
          "额外加入5个节奏变体；关闭时只添加3个独立动作素材。");
        // When disabled nothing is loaded and no patch is applied, so the game runs unchanged.
        if (!modEnabled.Value) return;
        string root = Path.GetDirectoryName(Info.Location);
        // The first speed is the base move; later speeds become tempo variants only when
        // TempoVariations is on.
        Load(root, "default_dance.bundle", "Assets/Fortnite_Default_Dance.anim",
          "Assets/default_dance_icon.png", "default_dance", "默认舞", "Default Dance",
          new float[] { 1f, .7f, 1.35f, 1.7f });
        Load(root, "twerk.bundle", "Assets/Twerk.anim", "Assets/Twerk.png",
          "twerk", "扭胯舞", "Twerk", new float[] { 1f, .7f, 1.35f });
        Load(root, "middle_finger.bundle", "Assets/Middle_Finger.anim",
          "Assets/middle_finger.png", "middle_finger", "竖中指", "Middle Finger",
          new float[] { 1f });
        if (Config.Bind("General", "RepoEmotes", true,
          "添加 SomeEmotesREPO 2.0.1 的27个重定向动作/姿势，重启生效。").Value) LoadRepo(root);
        // Returning before PatchAll leaves the wheel and emote handling untouched when no clip
        // loaded.
        if (Moves.Count == 0) { Logger.LogError("没有可用动作素材，保留原版轮盘。"); return; }
        harmony = new Harmony(Id);
        harmony.PatchAll(typeof(Plugin).Assembly);
        Logger.LogInfo("Loaded " + Moves.Count + " wheel entries; R wheel extends automatically.");
    }
    void LoadRepo(string root)
    {
        string path = Path.Combine(root, "repo_emotes.bundle");
        // A missing bundle is skipped quietly; any later failure is logged and entries added
        // before it stay in Moves.
        if (!File.Exists(path)) return;
        try {
            AssetBundle b = AssetBundle.LoadFromFile(path);
            if (!b) throw new IOException("Cannot load REPO emote bundle");
            bundles.Add(b);
            // Prefab is the source humanoid rig that RepoRetarget works from.
            RepoRetarget.Prefab = b.LoadAsset<GameObject>("assets/emotebundle/emote.prefab");
            if (!RepoRetarget.Prefab) throw new IOException("Missing source humanoid rig");
            var zh = new Dictionary<string, string> {
              {"Air Horse Gallop","骑马舞"},{"Baby Shark","鲨鱼宝宝"},
              {"Bboy Uprock","街舞步伐"},{"Bellydancing","肚皮舞"},
              {"Breakdance Uprock","霹雳舞步"},{"Brooklyn Uprock","布鲁克林街舞"},
              {"Can Can","康康舞"},{"Capoeira","卡波耶拉"},{"Dancing","欢快舞蹈"},
              {"Dancing Running Man","奔跑舞"},{"Female Dance Pose 1","舞蹈姿势一"},
              {"Female Dance Pose 2","舞蹈姿势二"},{"Hip Hop Dancing 1","嘻哈舞一"},
              {"Hip Hop Dancing 2","嘻哈舞二"},{"Hip Hop Dancing 3","嘻哈舞三"},
              {"House Dancing","浩室舞"},{"Jazz Dancing","爵士舞"},
              {"Male Dance Pose","舞蹈定格"},{"Robot Hip Hop Dance","机械嘻哈舞"},
              {"Samba Dancing 1","桑巴舞一"},{"Samba Dancing 2","桑巴舞二"},
              {"Samba Dancing 3","桑巴舞三"},{"Shuffling","曳步舞"},
              {"Swing Dancing","摇摆舞"},{"Thriller","颤栗舞"},
              {"Tut Hip Hop Dance","手臂几何舞"},{"Twist Dance","扭扭舞"}
            };
            // The rig is disposed once every icon has been built from it.
            using (var rig = new RepoRetarget.SourceRig()) {
                foreach (AnimationClip clip in b.LoadAllAssets<AnimationClip>()
                  .OrderBy(x => x.name, StringComparer.Ordinal)) {
                    string zhName;
                    // Only clips that have a translation entry and carry humanoid motion are
                    // added.
                    if (!zh.TryGetValue(clip.name, out zhName) || !clip.isHumanMotion) continue;
                    EmoteWheelData data = ScriptableObject.CreateInstance<EmoteWheelData>();
                    // anim and emoteName share one prefixed id, e.g. "Baby Shark" becomes
                    // "PeakMoreEmotes_repo_Baby_Shark"; Find and NamePatch look moves up by that
                    // id.
                    data.anim = data.emoteName = Prefix + "repo_"
                      + clip.name.Replace(' ', '_');
                    data.emoteSprite = rig.Icon(clip);
                    data.requireGrounded = true;
                    Moves.Add(new Move { Data = data, Clip = clip, Speed = 1f,
                      Zh = zhName, En = clip.name, Retarget = true });
                }
                Logger.LogInfo("REPO source loaded: " +
                  Moves.Count(x => x.Retarget) + " retargeted emotes/poses.");
            }
        } catch (Exception ex) { Logger.LogError("REPO pack: " + ex); }
    }
    void Load(string root, string file, string clipPath, string iconPath,
      string id, string zh, string en, float[] speeds)
    {
        try {
            AssetBundle b = AssetBundle.LoadFromFile(Path.Combine(root, file));
            if (!b) throw new IOException("Cannot load bundle " + file);
            bundles.Add(b);
            AnimationClip clip = b.LoadAsset<AnimationClip>(clipPath);
            Texture2D tex = b.LoadAsset<Texture2D>(iconPath);
            if (!clip || !tex) throw new IOException("Missing clip/icon in " + file);
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
              new Vector2(.5f, .5f));
            for (int i = 0; i < speeds.Length; i++) {
                // With variations off, only index 0 is added.
                if (i > 0 && !variations.Value) break;
                // The base entry has no tag; 0.7 gives " ×0.7" and 1.35 gives " ×1.35".
                string tag = i == 0 ? "" : string.Format(" ×{0:0.##}", speeds[i]);
                EmoteWheelData data = ScriptableObject.CreateInstance<EmoteWheelData>();
                // Ids number the speeds, e.g. "PeakMoreEmotes_twerk_2" is Twerk at 1.35; all
                // variants share one clip and sprite.
                data.anim = data.emoteName = Prefix + id + "_" + i;
                data.emoteSprite = sprite;
                data.requireGrounded = true;
                Moves.Add(new Move { Data = data, Clip = clip, Speed = speeds[i],
                  Zh = zh + tag, En = en + tag });
            }
            Logger.LogInfo(string.Format("Asset OK: {0}, {1:0.00}s, {2}", id,
              clip.length, clip.name));
        } catch (Exception ex) { Logger.LogError(file + ": " + ex.Message); }
    }
    /// <summary>
    /// Linear search by anim id; returns null for the game's own emotes.
    /// </summary>
    internal static Move Find(string name) { return Moves.Find(m => m.Data.anim == name); }
    /// <summary>
    /// Lets other classes log through the plugin's logger.
    /// </summary>
    internal void LoggerForRetarget(string message) { Logger.LogInfo(message); }
    internal static void Extend(EmoteWheel wheel)
    {
        object ignored; if (Wheels.TryGetValue(wheel, out ignored)) return;
        int original = wheel.data.Length;
        // Rounds up to whole pages of 8, e.g. 6 existing plus 35 custom is 41, giving (41+7)/8*8 =
        // 48 slots and 6 pages; the padding slots stay null.
        int total = (original + Moves.Count + 7) / 8 * 8;
        Array.Resize(ref wheel.data, total);
        for (int i = 0; i < Moves.Count; i++) wheel.data[original + i] = Moves[i].Data;
        wheel.pages = total / 8;
        // The wheel is marked so a later InitWheel does not append the moves a second time.
        Wheels.Add(wheel, new object());
        Instance.Logger.LogInfo(string.Format("Wheel extended: {0} existing + {1} custom, {2} pages.",
          original, Moves.Count, wheel.pages));
    }
    internal static void Stop(CharacterAnimations animations, Playback state)
    {
        // The override controller stays on the animator; PlayPatch reuses it for the next move or
        // restores the slot for a game emote.
        Character character = CharacterRef(animations);
        Animator animator = character.refs.animator;
        state.Move = null;
        Emoting(animations) = false;
        animator.SetBool("Emote", false);
        animator.speed = state.PreviousSpeed;
        character.data.overrideIKForSeconds = state.PreviousIK;
        var retarget = character.GetComponent<RepoRetarget>();
        if (retarget) retarget.Release();
    }
    /// <summary>
    /// Removes every patch this plugin applied.
    /// </summary>
    void OnDestroy() { if (harmony != null) harmony.UnpatchSelf(); }

    [HarmonyPatch(typeof(EmoteWheel), "InitWheel")]
    static class WheelPatch { static void Prefix(EmoteWheel __instance) { Extend(__instance); } }

    [HarmonyPatch(typeof(EmoteWheel), "Update")]
    static class ScrollPatch {
        static readonly MethodInfo Tab = AccessTools.Method(typeof(EmoteWheel), "Tab");
        static void Postfix(EmoteWheel __instance)
        { if (Input.mouseScrollDelta.y != 0) Tab.Invoke(__instance,
            new object[] { Input.mouseScrollDelta.y < 0 ? 1 : -1 }); }
    }

    [HarmonyPatch(typeof(LocalizedText), "GetText", new[] { typeof(string), typeof(bool) })]
    static class NamePatch {
        // Mod ids skip the original lookup: both Chinese languages get Zh, every other language
        // gets En.
        static bool Prefix(string id, ref string __result)
        { Move m = Find(id); if (m == null) return true;
          bool zh = LocalizedText.CURRENT_LANGUAGE == LocalizedText.Language.CHINESESIMPLE
            || LocalizedText.CURRENT_LANGUAGE == LocalizedText.Language.CHINESETRADITIONAL;
          __result = zh ? m.Zh : m.En; return false; }
    }

    [HarmonyPatch(typeof(CharacterAnimations), "RPCA_PlayRemove")]
    static class PlayPatch {
        /// <summary>
        /// Snapshots the local transform of every child of the animator, including inactive ones,
        /// and writes them back after the original call.
        /// </summary>
        internal sealed class PhysicalPose {
            readonly Transform[] transforms; readonly Vector3[] positions;
            readonly Quaternion[] rotations; readonly Vector3[] scales;
            internal PhysicalPose(Animator animator) {
                transforms = animator.GetComponentsInChildren<Transform>(true);
                positions = transforms.Select(t => t.localPosition).ToArray();
                rotations = transforms.Select(t => t.localRotation).ToArray();
                scales = transforms.Select(t => t.localScale).ToArray();
            }
            internal void Restore() { for (int i = 0; i < transforms.Length; i++) {
                // Transforms destroyed in the meantime are skipped.
                Transform t = transforms[i]; if (!t) continue;
                t.SetLocalPositionAndRotation(positions[i], rotations[i]);
                t.localScale = scales[i]; } }
        }
        static bool Prefix(CharacterAnimations __instance, ref string emoteName, ref PhysicalPose __state)
        {
            Character character = CharacterRef(__instance);
            Animator animator = character.refs.animator;
            if (!animator || string.IsNullOrEmpty(emoteName)) return true;
            Playback state = Playing.GetOrCreateValue(__instance);
            // A snapshot is taken when starting a mod move or when a game emote runs on the
            // override controller.
            if (Find(emoteName) != null || (state.Controller != null
              && animator.runtimeAnimatorController == state.Controller))
                __state = new PhysicalPose(animator);
            // Any running move ends before the new request is handled.
            if (state.Move != null) Stop(__instance, state);
            Move move = Find(emoteName);
            if (move == null) {
                // A prefixed name not found in Moves is dropped so the game never receives it.
                if (emoteName.StartsWith(Plugin.Prefix, StringComparison.Ordinal)) return false;
                // A game emote on the override controller gets the original clip back in the slot,
                // so the game's own animation plays.
                if (state.Controller != null && animator.runtimeAnimatorController == state.Controller)
                    state.Controller[Slot] = state.Original;
                return true;
            }
            // Same conditions that TimingPatch uses to end a move.
            if (character.data.dead || character.data.fullyPassedOut
              || character.data.isClimbing || character.data.isRopeClimbing) return false;
            try {
                // A new override is built only when none exists or the animator's controller was
                // replaced; Base records the controller it wraps.
                if (state.Controller == null || animator.runtimeAnimatorController != state.Controller) {
                    state.Base = animator.runtimeAnimatorController;
                    state.Controller = new AnimatorOverrideController(state.Base);
                    state.Original = state.Controller[Slot];
                    if (!state.Original) throw new InvalidOperationException(
                      "Missing override slot " + Slot);
                    animator.runtimeAnimatorController = state.Controller;
                    PlayableGraph graph = animator.playableGraph;
                    if (graph.IsValid()) {
                        // The animator's playable graph is switched to manual time updates and
                        // stopped.
                        graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
                        graph.Stop();
                    }
                }
                // Retargeted moves put the game idle clip in the slot (or the original if absent)
                // while RepoRetarget drives the pose; others play their clip directly.
                state.Controller[Slot] = move.Retarget
                  ? state.Base.animationClips.FirstOrDefault(c => c.name == "A_Scout_Idle3")
                    ?? state.Original : move.Clip;
                state.Move = move; state.Started = Time.time;
                state.PreviousSpeed = animator.speed;
                state.PreviousIK = character.data.overrideIKForSeconds;
                // IK stays overridden for the move's whole duration.
                character.data.overrideIKForSeconds = move.Duration;
                if (move.Retarget) (character.GetComponent<RepoRetarget>()
                  ?? character.gameObject.AddComponent<RepoRetarget>()).Begin(animator, move.Clip);
                // Rewriting the ref argument makes the original method play the Slot state, which
                // now holds the override clip.
                emoteName = Slot;
                Instance.Logger.LogInfo(string.Format("Playing {0} on {1}, duration={2:0.00}s",
                  move.En, character.name, move.Duration));
                return true;
            } catch (Exception ex) {
                // On failure the move is cleared and the original call is skipped.
                Instance.Logger.LogError(ex); state.Move = null; return false;
            }
        }
        /// <summary>
        /// Runs after the original even when it throws, restoring the pose and returning the
        /// exception unchanged.
        /// </summary>
        static Exception Finalizer(Exception __exception, PhysicalPose __state)
        { if (__state != null) __state.Restore(); return __exception; }
    }

    [HarmonyPatch(typeof(Bodypart), "SaveAnimationData")]
    static class RagdollPosePatch {
        static void Prefix(Bodypart __instance)
        {
            // Acts only during physics steps, and only for the first ragdoll part, so the pose is
            // captured once per step.
            if (!Time.inFixedTimeStep) return;
            var source = __instance.GetComponentInParent<RepoRetarget>();
            if (!source || !source.Active) return;
            var parts = __instance.GetComponentInParent<Character>().refs.ragdoll.partList;
            if (parts.Count > 0 && parts[0] == __instance) source.CapturePhysicsPose();
        }
    }

    [HarmonyPatch(typeof(CharacterAnimations), "Update")]
    static class TimingPatch {
        static void Prefix(CharacterAnimations __instance)
        { Playback state; if (Playing.TryGetValue(__instance, out state) && state.Move != null)
            SinceStart(__instance) = Mathf.Min(SinceStart(__instance), 1f); }
        static void Postfix(CharacterAnimations __instance)
        {
            Playback state; if (!Playing.TryGetValue(__instance, out state) || state.Move == null) return;
            Character character = CharacterRef(__instance);
            // A move stops when emoting ends, its Duration elapses, the character dies, passes out
            // or climbs, or another controller replaces the override; otherwise its speed, e.g.
            // 1.7, is reapplied every frame.
            if (!Emoting(__instance) || Time.time - state.Started >= state.Move.Duration
              || character.data.dead || character.data.fullyPassedOut
              || character.data.isClimbing || character.data.isRopeClimbing
              || character.refs.animator.runtimeAnimatorController != state.Controller)
                Stop(__instance, state);
            else character.refs.animator.speed = state.Move.Speed;
        }
    }
}
}
