/*
 * Loads the KillzyaSounds assembly, calls its private static Silence method by reflection, and
 * checks that the bytes are a 44-byte mono 16-bit 44100 Hz PCM WAV header followed only by zero
 * samples.
 */
using System;
using System.Reflection;
using System.Text;
using Xunit;

public class SilenceTest {
    // The warm-up WAV that Main writes to killzya-hush.wav.
    [Fact]
    public void HushIsAWholeSilentQuarterSecondWav() {
        MethodInfo silence = Assembly.Load("KillzyaSounds").GetType("KillzyaSounds", true)
            .GetMethod("Silence", BindingFlags.NonPublic | BindingFlags.Static);
        // A quarter second gives 11025 samples of two bytes, so 22050 data bytes.
        byte[] w = (byte[])silence.Invoke(null, new object[] { 0.25 });

        Assert.Equal(44 + 22050, w.Length);
        Assert.Equal("RIFF", Encoding.ASCII.GetString(w, 0, 4));
        // The RIFF size excludes its own eight-byte tag and length.
        Assert.Equal(36 + 22050, BitConverter.ToInt32(w, 4));
        Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(w, 8, 8));
        Assert.Equal(16, BitConverter.ToInt32(w, 16));
        Assert.Equal(1, BitConverter.ToInt16(w, 20));
        Assert.Equal(1, BitConverter.ToInt16(w, 22));
        Assert.Equal(44100, BitConverter.ToInt32(w, 24));
        // Byte rate is 44100 samples times a two-byte block.
        Assert.Equal(88200, BitConverter.ToInt32(w, 28));
        Assert.Equal(2, BitConverter.ToInt16(w, 32));
        Assert.Equal(16, BitConverter.ToInt16(w, 34));
        Assert.Equal("data", Encoding.ASCII.GetString(w, 36, 4));
        Assert.Equal(22050, BitConverter.ToInt32(w, 40));
        Assert.All(w[44..], b => Assert.Equal(0, b));
    }
}
