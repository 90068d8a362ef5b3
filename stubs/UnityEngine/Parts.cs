// Stand-in for the game engine's time, input, camera, log, devices, renderer parts and UI, written
// from the calls in src/. Speakers, particles and animation are plain: sounds print a line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static float timeSinceLevelLoad => Engine.levelTime;
    }

    /// <summary>
    /// The host program sets the axes and presses buttons; a press lasts one frame.
    /// </summary>
    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<string> pressed = new HashSet<string>();

        public static Vector3 mousePosition { get; set; }

        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;

        public static bool GetButtonDown(string buttonName) => pressed.Contains(buttonName);

        public static void SetAxisRaw(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public static void PressButton(string buttonName)
        {
            pressed.Add(buttonName);
        }

        internal static void EndFrame()
        {
            pressed.Clear();
        }

        internal static void Clear()
        {
            axes.Clear();
            pressed.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }
    }

    public enum DepthTextureMode
    {
        None,
        Depth
    }

    /// <summary>
    /// The screen is the ground seen from straight above, one pixel a world unit.
    /// </summary>
    public class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode;

        public static Camera main => Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x, transform.position.y, position.y), Vector3.down);
        }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    /// <summary>
    /// Prints a line naming each clip asked for, in place of speakers.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        public AudioClip clip;
        public bool loop;

        public void Play()
        {
            PlayOneShot(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("Sound: " + clip?.name);
        }
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Emit(int count)
        {
        }
    }

    public class Animator : Behaviour
    {
        public void SetFloat(string name, float value)
        {
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Text : Behaviour
    {
        public string text;
        public Color color;
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }
}
