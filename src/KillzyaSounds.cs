/*
 * Plays sound files on request: a background thread reads tab-separated play commands from stdin
 * and queues each onto the dispatcher thread, where Play starts a MediaPlayer unless the live set
 * already holds the request's max. Players leave the set when they end or fail. When stdin closes,
 * the reader shuts the dispatcher down, ending Main.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media;

// Plays one-shot sound effects, and reports on stdout what
// happened ("ok", "busy" or "fail" followed by the file name).
// Lines on stdin look like: play <TAB> file <TAB> volume(0..1) <TAB> max
static class KillzyaSounds {
    static Dispatcher ui;
    static readonly HashSet<MediaPlayer> live = new HashSet<MediaPlayer>();
    static readonly object outLock = new object();

    [STAThread]
    static void Main() {
        ui = Dispatcher.CurrentDispatcher;
        // Warm the audio stack with a blank, inaudible sound.
        string hush = Path.Combine(Path.GetTempPath(), "killzya-hush.wav");
        try {
            if (!File.Exists(hush)) File.WriteAllBytes(hush, Silence(0.25));
            // The warm-up runs silently with max 8 and holds a slot in live until it ends.
            ui.BeginInvoke(new Action(delegate { Play(hush, 0, 8, false); }));
        } catch { }

        Thread reader = new Thread(Read);
        reader.IsBackground = true;
        reader.Start();
        // Blocks until the reader requests shutdown.
        Dispatcher.Run();
    }

    static void Read() {
        try {
            string line;
            while ((line = Console.In.ReadLine()) != null) {
                string[] p = line.Split('\t');
                if (p.Length < 4 || p[0] != "play") continue;
                string file = p[1];
                // Invariant culture makes "0.5" parse whatever the locale; an unparsable volume
                // becomes 1.
                double vol; if (!double.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out vol)) vol = 1;
                int max; if (!int.TryParse(p[3], out max)) max = 3;
                // Clamping turns volume 1.5 into 1 and max 0 into 1.
                ui.BeginInvoke(new Action(delegate { Play(file, Math.Max(0, Math.Min(1, vol)), Math.Max(1, max), true); }));
            }
        } catch { }
        ui.BeginInvokeShutdown(DispatcherPriority.Normal);
    }

    static void Play(string file, double vol, int max, bool tell) {
        // With max 3 and three players still live, the request gets "busy".
        if (live.Count >= max) { if (tell) Say("busy", file); return; }
        if (!File.Exists(file)) { if (tell) Say("fail", file); return; }
        MediaPlayer player = new MediaPlayer();
        live.Add(player);
        // The flag makes cleanup run once even if both ended and failed fire.
        bool alive = true;
        Action end = delegate {
            if (alive) { alive = false; live.Remove(player); player.Close(); }
        };
        player.MediaEnded += delegate { end(); };
        player.MediaFailed += delegate(object s, ExceptionEventArgs e) { end(); if (tell) Say("fail", file); };
        // "ok" is sent on open, before playback finishes.
        player.MediaOpened += delegate { if (tell) Say("ok", file); };
        player.Volume = vol;
        player.Open(new Uri(Path.GetFullPath(file)));
        player.Play();
    }

    static void Say(string what, string file) { lock (outLock) { try { Console.Out.WriteLine(what + "\t" + file); Console.Out.Flush(); } catch { } } }

    // Silence of the given length, as a WAV file.
    static byte[] Silence(double seconds) {
        int rate = 44100;
        // Two bytes per 16-bit mono sample: 0.25 s gives 11025 samples, 22050 bytes.
        int bytes = (int)(rate * seconds) * 2;
        MemoryStream m = new MemoryStream();
        BinaryWriter w = new BinaryWriter(m);
        w.Write(new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F' }); w.Write(36 + bytes);
        w.Write(new byte[] { (byte)'W', (byte)'A', (byte)'V', (byte)'E', (byte)'f', (byte)'m', (byte)'t', (byte)' ' });
        // PCM format 1, one channel, byte rate rate*2, block align 2, 16 bits.
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write(new byte[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a' }); w.Write(bytes); w.Write(new byte[bytes]);
        w.Flush();
        return m.ToArray();
    }
}
