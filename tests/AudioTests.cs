/*
 * Checks the microphone-driven wave grid. Each test feeds a fresh scene a generated sine-wave WAV
 * file through the MICROPHONE_WAV environment variable, or no file at all, then inspects the
 * scene's AudioSource and mesh. Listen writes the file and sets the variable just before the scene
 * is built and run. It clears the variable afterwards so later scenes start without one.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class AudioTests
{
    // Runs a scene whose microphone is a WAV file of a pure tone (16-bit PCM, mono, 44.1 kHz), or none.
    static Host Listen(double? hertz, int frames)
    {
        string path = null;
        if (hertz != null)
        {
            path = Path.GetTempFileName();
            using var writer = new BinaryWriter(File.Create(path));
            writer.Write("RIFF"u8);
            // The RIFF size counts the 36 header bytes after this field plus 88200 data bytes:
            // 44100 samples of 2 bytes each, one second of sound.
            writer.Write(36 + 88200);
            writer.Write("WAVEfmt "u8);
            writer.Write(16);
            // Format tag 1 is PCM, followed by one channel; the byte rate 88200 is 44100 × 1 × 2,
            // and the block align is 2 bytes per frame.
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(44100);
            writer.Write(88200);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8);
            writer.Write(88200);
            // An amplitude of 16000 stays inside the signed 16-bit range; at 1000 Hz each cycle
            // spans 44.1 samples.
            for (int i = 0; i < 44100; i++)
                writer.Write((short)(16000 * System.Math.Sin(2 * System.Math.PI * hertz.Value * i / 44100)));
        }
        System.Environment.SetEnvironmentVariable("MICROPHONE_WAV", path);
        var host = new Host(1);
        host.Run("-", frames);
        System.Environment.SetEnvironmentVariable("MICROPHONE_WAV", null);
        return host;
    }

    [Fact]
    public void TheFirstMicrophonePlaysALoopingTenSecondClip()
    {
        AudioSource source = Listen(1000, 3).wave.GetComponent<AudioSource>();
        // 441000 samples at 44100 Hz make a ten-second clip, ten times the length of the
        // one-second file.
        Assert.Equal(441000, source.clip.samples);
        Assert.Equal(44100, source.clip.frequency);
    }

    [Fact]
    public void WithoutAMicrophoneItSaysSoAndTheMeshStaysFlat()
    {
        var log = new StringWriter();
        TextWriter error = System.Console.Error;
        System.Console.SetError(log);
        Host host = Listen(null, 50);
        // The error stream is restored right after the run, so the captured log holds only that
        // scene's output.
        System.Console.SetError(error);
        Assert.Contains("No Mic found!!", log.ToString());
        Assert.Null(host.wave.GetComponent<AudioSource>().clip);
        Assert.All(host.wave.GetComponent<MeshFilter>().mesh.vertices, v => Assert.Equal(0f, v.y));
    }

    [Fact]
    public void AToneRaisesTheGridAtItsBinColumnAndSpreadsOutward()
    {
        Mesh mesh = Listen(1000, 50).wave.GetComponent<MeshFilter>().mesh;
        // 128 × 128 vertices form 127 × 127 quads, each split into two triangles of three indices.
        Assert.Equal(128 * 128, mesh.vertices.Length);
        Assert.Equal(6 * 127 * 127, mesh.triangles.Length);
        int peak = 0;
        for (int i = 0; i < mesh.vertices.Length; i++)
        {
            if (mesh.vertices[i].y > mesh.vertices[peak].y)
                peak = i;
            // A row or column of 0 or 127 is the border ring, which must stay at height zero.
            if (i / 128 % 127 == 0 || i % 128 % 127 == 0)
                Assert.Equal(0f, mesh.vertices[i].y);
        }
        Assert.Equal(6, peak % 128);
        Assert.True(mesh.vertices[peak].y > 0f);
        // One row out from the middle row 63, the height is 95% of the middle height, to three
        // decimals.
        Assert.Equal(0.95f * mesh.vertices[63 * 128 + 6].y, mesh.vertices[62 * 128 + 6].y, 3);
        // Row 10, column 100 lies far from the raised column, so its normal points straight up; at
        // column 5, just left of the peak, the surface rises toward +x, so the normal tilts toward
        // negative x.
        Assert.Equal(new Vector3(0f, 1f, 0f), mesh.normals[10 * 128 + 100]);
        Assert.True(mesh.normals[63 * 128 + 5].x < 0f);
    }
}
