/*
 * Plays humanoid clips made for another rig on a character whose bones carry the names in Map.
 * SourceRig instantiates Prefab and resolves its humanoid bone transforms in Map order. Its Icon
 * method poses the rig at half the clip and draws the bones as white lines on a transparent
 * texture. Begin pairs each Map entry with a transform of that name under the given animator.
 * CapturePhysicsPose then samples the clip on the rig at the elapsed time and turns each paired
 * target bone so that it points at its child the way the source bone does. Release destroys the
 * rig, which ends Active.
 */
using System;
using System.Linq;
using UnityEngine;
using static UnityEngine.HumanBodyBones;

namespace PeakMoreEmotes {
internal sealed class RepoRetarget : MonoBehaviour
{
    /// <summary>
    /// Must be set before any SourceRig is built, because each rig is an Instantiate copy of it.
    /// </summary>
    internal static GameObject Prefab;
    // Parents come first.
    static readonly (HumanBodyBones Bone, string Name, int Parent)[] Map = {
      (Hips, "Hip", -1), (Spine, "Mid", 0), (Chest, "Torso", 1), (Head, "Head", 2),
      (LeftUpperArm, "Arm_L", 2), (LeftLowerArm, "Elbow_L", 4), (LeftHand, "Hand_L", 5),
      (RightUpperArm, "Arm_R", 2), (RightLowerArm, "Elbow_R", 7), (RightHand, "Hand_R", 8),
      (LeftUpperLeg, "Leg_L", 0), (LeftLowerLeg, "Knee_L", 10), (LeftFoot, "Foot_L", 11),
      (RightUpperLeg, "Leg_R", 0), (RightLowerLeg, "Knee_R", 13), (RightFoot, "Foot_R", 14)
    };
    internal sealed class SourceRig : IDisposable
    {
        internal readonly GameObject Root = Instantiate(Prefab);
        internal readonly Transform[] Bones;
        /// <summary>
        /// Bones follows Map order, and an entry that the avatar lacks stays null; every later step
        /// checks for that.
        /// </summary>
        internal SourceRig() { Animator a = Root.GetComponent<Animator>(); Bones = Map.Select(m => a.GetBoneTransform(m.Bone)).ToArray(); }
        public void Dispose() { Destroy(Root); }
        internal Sprite Icon(AnimationClip clip)
        {
            const int size = 128;
            // Samples the middle of the clip, for example 2 s into a 4 s clip.
            clip.SampleAnimation(Root, clip.length / 2);
            Transform r = Root.transform;
            // Positions are taken in the rig root's own frame, so the icon does not depend on how
            // the root is turned.
            Vector3[] p = Bones.Select(b => b ? Quaternion.Inverse(r.rotation) * (b.position - r.position) : default(Vector3)).ToArray();
            Vector3[] used = p.Where((v, i) => Bones[i]).ToArray();
            float minX = used.Min(v => v.x), minY = used.Min(v => v.y);
            // The larger extent fills 111 pixels, leaving 8 pixels below and 9 above in a
            // 128-pixel icon; the 1e-4 floor keeps a single point from dividing by zero, and with
            // no bones at all Min throws.
            float scale = (size - 17) / Math.Max(1e-4f, Math.Max(used.Max(v => v.x) - minX, used.Max(v => v.y) - minY));
            var tex = new Texture2D(size, size);
            // This clears every pixel to alpha 0, so only the drawn segments are visible.
            tex.SetPixels(new Color[size * size]);
            for (int i = 0; i < Map.Length; i++) {
                int j = Map[i].Parent; if (j < 0 || !Bones[i] || !Bones[j]) continue;
                // Walks each parent-to-child segment in steps of 1/128 and sets one white pixel
                // per step.
                for (float t = 0; t <= 1; t += 1f / size) { Vector3 v = p[j] + (p[i] - p[j]) * t;
                    tex.SetPixel(8 + (int)((v.x - minX) * scale), 8 + (int)((v.y - minY) * scale), Color.white); }
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(.5f, .5f));
        }
    }
    Animator animator; AnimationClip clip; float started;
    SourceRig rig; Transform[] targets;
    internal bool Active { get { return rig != null; } }
    internal void Begin(Animator animator, AnimationClip clip)
    {
        this.animator = animator; this.clip = clip; started = Time.time;
        Release(); rig = new SourceRig();
        Transform[] all = animator.GetComponentsInChildren<Transform>(true);
        // A target is looked up by transform name only where the rig has the bone; otherwise it
        // stays null.
        targets = Map.Select((m, i) => rig.Bones[i] ? all.FirstOrDefault(t => t.name == m.Name) : null).ToArray();
        Plugin.Instance.LoggerForRetarget(string.Format("Retarget {0} on {1}: {2}/{3} bones paired.",
          clip.name, name, targets.Count(t => t), Map.Length));
    }
    internal void CapturePhysicsPose()
    {
        // Loops at the elapsed time. Clips shorter than 0.1 s, such as a 0-length pose, hold frame
        // 0 instead of taking a modulo by zero.
        clip.SampleAnimation(rig.Root, clip.length < 0.1f ? 0 : (Time.time - started) % clip.length);
        Transform source = rig.Root.transform, target = animator.transform;
        for (int i = 0; i < Map.Length; i++) {
            // Takes the first Map entry whose parent is i, for example Head for Torso. Hands, feet
            // and Head have no child and are skipped.
            int c = Array.FindIndex(Map, m => m.Parent == i);
            if (c < 0 || !targets[i] || !targets[c]) continue;
            // want is the source bone's direction to its child, moved from the rig root's frame
            // into the character's frame.
            Vector3 want = target.rotation * (Quaternion.Inverse(source.rotation)
              * (rig.Bones[c].position - rig.Bones[i].position));
            // Bones turn in Map order, parents first, so a child's world position already reflects
            // its parent's turn when it is read. For Thriller, Arm_L to Elbow_L starts along (-1,
            // 0, 0) and is turned onto (-1, -1, 0).
            targets[i].rotation = Quaternion.FromToRotation(targets[c].position - targets[i].position, want)
              * targets[i].rotation;
        }
    }
    internal void Release() { if (rig != null) rig.Dispose(); rig = null; }
}
}
