// Stand-in for what the game shows and plays: dialogue, music and sounds, the camera, Leshy's arms and masks, the
// table, prefabs from the resource bank, and the scene's singletons and coroutines. What a player would see or
// hear is printed.
using System;
using System.Collections;
using UnityEngine;

namespace DiskCardGame
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T instance;

        /// <summary>Made on first use, on a game object of its own, as the scene would hold it.</summary>
        public static T Instance => instance ??= new GameObject(typeof(T).Name).AddComponent<T>();
    }

    public class CustomCoroutine : Singleton<CustomCoroutine>
    {
        public static void WaitOnConditionThenExecute(Func<bool> condition, Action action) => Instance.StartCoroutine(WaitThen(new WaitUntil(condition), action));

        /// <summary>
        /// In this stub unscaledTime is ignored and the wait passes at once, since StartCoroutine
        /// runs a WaitForSeconds straight through; in the game the action runs only after that many
        /// seconds.
        /// </summary>
        public static void WaitThenExecute(float wait, Action action, bool unscaledTime = false) => Instance.StartCoroutine(WaitThen(new WaitForSeconds(wait), action));

        private static IEnumerator WaitThen(object wait, Action action)
        {
            yield return wait;
            action();
        }
    }

    public enum Emotion { Neutral }

    public class DialogueEvent
    {
        public enum Speaker { Single }
    }

    public class TextDisplayer : Singleton<TextDisplayer>
    {
        public enum LetterAnimation { None, Jitter }

        public void ShowMessage(string message, Emotion emotion = Emotion.Neutral, LetterAnimation letterAnimation = LetterAnimation.Jitter) => Show(message);

        /// <summary>
        /// In this stub length and speed are ignored and the text is never cleared; the game keeps
        /// the message up for length seconds and then clears it.
        /// </summary>
        public IEnumerator ShowThenClear(string message, float length, float speed = 0f)
        {
            Show(message);
            yield break;
        }

        /// <summary>
        /// Returns as soon as the message is printed in this stub, while the game's version waits
        /// for the player's input; the effect, speaker and format arguments are ignored here.
        /// </summary>
        public IEnumerator ShowUntilInput(string message, float effectFOVOffset = -2.5f, float effectEyelidIntensity = 0.5f, Emotion emotion = Emotion.Neutral,
            LetterAnimation letterAnimation = LetterAnimation.Jitter, DialogueEvent.Speaker speaker = DialogueEvent.Speaker.Single, string[] formatStrings = null, bool obeyTimescale = true)
        {
            Show(message);
            yield break;
        }

        private static void Show(string message) => Console.WriteLine("[Says] " + message);
    }

    public enum MixerGroup { TableObjectsSFX, LeshyAnimation }

    public static class AudioParams
    {
        public class Pitch
        {
            public enum Variation { None, Default }

            public Pitch(Variation variation) { }
        }
    }

    public class AudioController : Singleton<AudioController>
    {
        public void PlaySound3D(string soundId, MixerGroup mixerGroup, Vector3 position, float volume = 1f, float skipToTime = 0f, AudioParams.Pitch pitch = null,
            object repetition = null, object randomization = null, object distortion = null, bool looping = false) => Console.WriteLine($"[Sound] {soundId} at {position}");

        public void FadeOutLoop(float fadeTime) => Console.WriteLine("[Music] The music fades out.");

        public void SetLoopAndPlay(string loopName, int loopIndex = 0, bool changeLoopImmediately = true, bool resetLoop = true) => Console.WriteLine($"[Music] {loopName} plays.");

        public void SetLoopVolumeImmediate(float volume, int loopIndex = 0) => Console.WriteLine($"[Music] Volume {volume}.");
    }

    public enum View { Default, Board }

    public enum ViewLockState { Locked, Unlocked }

    public class ViewController
    {
        public ViewLockState LockState;
    }

    public class ViewManager : Singleton<ViewManager>
    {
        public ViewController Controller = new();

        public void SwitchToView(View view, bool immediate = false, bool lockAfter = false) => Console.WriteLine($"[View] {view}");
    }

    public class TableVisualEffectsManager : Singleton<TableVisualEffectsManager>
    {
        public void ThumpTable(float intensity) => Console.WriteLine("[Table] Thump!");
    }

    public class LeshyAnimationController : Singleton<LeshyAnimationController>
    {
        public class Arm
        {
            private readonly string side;

            public Arm(string side) => this.side = side;

            public void PlayAnimation(string animation) => Console.WriteLine($"[Leshy] {side} arm: {animation}");
            public void SetTrigger(string trigger) => Console.WriteLine($"[Leshy] {side} arm: {trigger}");
            public void SetHidden(bool hidden) => Console.WriteLine($"[Leshy] {side} arm {(hidden ? "hidden" : "shown")}");
            public void OffsetPosition(Vector3 offset, float speed) => Console.WriteLine($"[Leshy] {side} arm moves by {offset}");
            public void ResetPosition(float speed, bool immediate) => Console.WriteLine($"[Leshy] {side} arm moves back");
        }

        public Arm leftArm = new("Left"), rightArm = new("Right");
        public Arm LeftArm => leftArm;
        public Arm RightArm => rightArm;
        public bool puttingOnMask;
        public GameObject CurrentMask;
        public GameObject currentHeldMask;
        public Transform maskParent = new GameObject("MaskParent").transform;
        public Transform heldMaskParent = new GameObject("HeldMaskParent").transform;

        public void SetHeadTrigger(string trigger) => Console.WriteLine($"[Leshy] Head: {trigger}");
    }

    public static class ResourceBank
    {
        /// <summary>A prefab: a game object with a renderer and its material.</summary>
        public static T Get<T>(string pathName) where T : UnityEngine.Object
        {
            GameObject prefab = new(pathName.Substring(pathName.LastIndexOf('/') + 1));
            prefab.AddComponent<Renderer>().material.name = prefab.name;
            return (T)(UnityEngine.Object)prefab;
        }
    }
}
