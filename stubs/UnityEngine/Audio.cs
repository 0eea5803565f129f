// A plain stand-in for the Unity engine's microphone, audio source and mesh, written from the calls in
// src/. The one microphone is a WAV file (16-bit PCM) named by the setting MICROPHONE_WAV.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum UserAuthorization { Microphone }

    // Granted, as on the desktop player.
    public static class Application
    {
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation();
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
    }

    public static class Microphone
    {
        static string Setting => System.Environment.GetEnvironmentVariable("MICROPHONE_WAV");

        public static string[] devices => string.IsNullOrEmpty(Setting) ? new string[0] : new[] { Setting };

        // The one device's recording, and when it began; null while it is not recording.
        static AudioClip recording;
        static float recordedFrom;

        // The sample that the recording writes next.
        public static int GetPosition(string deviceName) => recording == null ? 0 : (int)((Time.time - recordedFrom) * recording.frequency) % recording.samples;

        public static void End(string deviceName) => recording = null;

        // A clip of lengthSec x frequency samples of the device's first channel, repeated.
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            byte[] wav = File.ReadAllBytes(deviceName);
            int channels = 1;
            for (int at = 12; at + 8 <= wav.Length; at += 8 + System.BitConverter.ToInt32(wav, at + 4) + 1 & ~1)
            {
                string chunk = Encoding.ASCII.GetString(wav, at, 4);
                if (chunk == "fmt ")
                    channels = System.BitConverter.ToInt16(wav, at + 10);
                if (chunk != "data")
                    continue;
                int count = System.BitConverter.ToInt32(wav, at + 4) / 2 / channels;
                var clip = new AudioClip { frequency = frequency, data = new float[lengthSec * frequency] };
                for (int i = 0; i < clip.data.Length; i++)
                    clip.data[i] = System.BitConverter.ToInt16(wav, at + 8 + i % count * 2 * channels) / 32768f;
                recordedFrom = Time.time;
                return recording = clip;
            }
            throw new InvalidDataException(deviceName + " holds no data chunk");
        }
    }

    public class AudioClip : Object
    {
        public int frequency;
        internal float[] data;
        public int samples => data.Length;
    }

    public enum FFTWindow { Blackman }

    public class AudioSource : Component
    {
        public AudioClip clip;
        float playedFrom = -1f;

        public void Play() => playedFrom = Time.time;

        // The magnitudes of bins 0 to n-1 of the 2n samples before the playing position, under a
        // Blackman window; zeros while nothing plays.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            System.Array.Clear(samples);
            if (clip == null || playedFrom < 0f)
                return;
            int n = 2 * samples.Length, length = clip.data.Length;
            long position = (long)((Time.time - playedFrom) * clip.frequency);
            var windowed = new double[n];
            for (int j = 0; j < n; j++)
                windowed[j] = clip.data[((position - n + j) % length + length) % length]
                    * (0.42 - 0.5 * System.Math.Cos(2 * System.Math.PI * j / (n - 1)) + 0.08 * System.Math.Cos(4 * System.Math.PI * j / (n - 1)));
            for (int k = 0; k < samples.Length; k++)
            {
                double re = 0, im = 0;
                for (int j = 0; j < n; j++)
                {
                    re += windowed[j] * System.Math.Cos(2 * System.Math.PI * k * j / n);
                    im -= windowed[j] * System.Math.Sin(2 * System.Math.PI * k * j / n);
                }
                samples[k] = (float)(System.Math.Sqrt(re * re + im * im) / n);
            }
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector2[] uv;
        public Vector3[] normals;

        // Each vertex's normal is the sum of its triangles' normals, made unit length.
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                Vector3 a = vertices[triangles[t]], u = vertices[triangles[t + 1]] - a, v = vertices[triangles[t + 2]] - a;
                var face = new Vector3(u.y * v.z - u.z * v.y, u.z * v.x - u.x * v.z, u.x * v.y - u.y * v.x);
                for (int i = 0; i < 3; i++)
                    sums[triangles[t + i]] += face;
            }
            for (int i = 0; i < sums.Length; i++)
                sums[i].Normalize();
            normals = sums;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }
}
