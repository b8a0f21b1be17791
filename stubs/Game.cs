// Stand-in for PEAK's own types: what PeakMoreEmotes reads and patches, in plain game logic.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;
using UnityEngine;

public class EmoteWheelData : ScriptableObject { public string anim, emoteName; public Sprite emoteSprite; public bool requireGrounded; }
public class EmoteWheel : MonoBehaviour
{
    public EmoteWheelData[] data; public int pages = 1, page;
    [MethodImpl(NoInlining)] public void InitWheel() { page = 0; }
    [MethodImpl(NoInlining)] public void Update() { }
    void Tab(int direction) { page = (page + direction + pages) % pages; }
}
public class LocalizedText
{
    public enum Language { ENGLISH, CHINESESIMPLE, CHINESETRADITIONAL }
    public static Language CURRENT_LANGUAGE;
    [MethodImpl(NoInlining)] public static string GetText(string id, bool printDebug = true) { return id; }
}
public class Character : MonoBehaviour
{
    public class Refs { public Animator animator; public Ragdoll ragdoll = new Ragdoll(); }
    public class Ragdoll { public List<Bodypart> partList = new List<Bodypart>(); }
    public class Data { public bool dead, fullyPassedOut, isClimbing, isRopeClimbing; public float overrideIKForSeconds; }
    public Refs refs = new Refs(); public Data data = new Data();
}
public class Bodypart : MonoBehaviour
{
    public Quaternion animationRotation;
    [MethodImpl(NoInlining)] public void SaveAnimationData() { animationRotation = transform.rotation; }
}
public class CharacterAnimations : MonoBehaviour
{
    Character character; bool emoting; float sinceEmoteStart;
    void Awake() { character = GetComponent<Character>(); }
    [MethodImpl(NoInlining)] public void RPCA_PlayRemove(string emoteName)
    { character.refs.animator.SetBool("Emote", true); character.refs.animator.Play(emoteName); emoting = true; sinceEmoteStart = 0; }
    [MethodImpl(NoInlining)] public void Update()
    { if (emoting && (sinceEmoteStart += Time.deltaTime) > 3f) { emoting = false; character.refs.animator.SetBool("Emote", false); } }
}
