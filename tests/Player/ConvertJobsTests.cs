using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using MC;
using MyCustomControl;
using NAudio.Codecs;
using NAudio.Wave;
using Xunit;

namespace Tests.Player
{
    /// <summary>
    /// The player's converters, each run in a folder of its own where Form1's Windows paths are
    /// literal names: a TSF archive and a c12 recording opened by createWavFile, and a trim saved
    /// as MP3.
    /// </summary>
    public class ConvertJobsTests : IDisposable
    {
        const string PlayerDir = @"c:\belreren\vr\Player";
        readonly string oldDir = Environment.CurrentDirectory;

        public ConvertJobsTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mc-convert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
        }

        [DllImport("libc")]
        static extern int chmod(string path, int mode);

        [DllImport("__Internal")]
        static extern void mono_runtime_set_main_args(int argc, string[] argv);

        static object Call(Form1 form, string method, params object[] args)
        {
            return typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        static object Field(Form1 form, string name)
        {
            return typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// The WAV holds 16-bit 8 kHz mono samples equal to the expected ones; NAudio's table
        /// decodes 0x7F, mu-law's negative zero, as -1 where G.711's reference code gives 0.
        /// </summary>
        static void AssertWav(IEnumerable<short> expected, string wav)
        {
            using (var reader = new WaveFileReader(wav))
            {
                Assert.Equal(new WaveFormat(8000, 16, 1), reader.WaveFormat);
                var data = new byte[reader.Length];
                reader.Read(data, 0, data.Length);
                Assert.Equal(expected, Enumerable.Range(0, data.Length / 2).Select(i => BitConverter.ToInt16(data, i * 2)),
                    (e, a) => Math.Abs(e - a) <= 1);
            }
        }

        /// <summary>
        /// The password createWavFile extracts with, read from its IL: the ldstr right before the
        /// call of ExtractWithPassword.
        /// </summary>
        static string ArchivePassword()
        {
            MethodInfo method = typeof(Form1).GetMethod("createWavFile", BindingFlags.NonPublic | BindingFlags.Instance);
            byte[] il = method.GetMethodBody().GetILAsByteArray();
            for (int i = 0; i + 10 <= il.Length; i++)
            {
                if (il[i] == 0x72 && il[i + 4] == 0x70 && il[i + 5] == 0x6F && il[i + 9] == 0x0A
                    && method.Module.ResolveMethod(BitConverter.ToInt32(il, i + 6)).Name == "ExtractWithPassword")
                    return method.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
            }
            throw new InvalidOperationException("createWavFile extracts with no password");
        }

        /// <summary>
        /// One captured Ethernet frame holding an IPv4 UDP datagram with an RTP packet.
        /// </summary>
        static void WriteRtp(BinaryWriter pcap, byte payloadType, byte[] payload)
        {
            int udp = 8 + 12 + payload.Length, ip = 20 + udp;
            pcap.Write(0L);
            pcap.Write(14 + ip);
            pcap.Write(14 + ip);
            pcap.Write(new byte[12]);
            pcap.Write(new byte[] { 8, 0, 0x45, 0, (byte)(ip >> 8), (byte)ip, 0, 0, 0, 0, 64, 17, 0, 0, 127, 0, 0, 1, 127, 0, 0, 1 });
            pcap.Write(new byte[] { 0x0F, 0xA0, 0x13, 0x88, (byte)(udp >> 8), (byte)udp, 0, 0 });
            pcap.Write(new byte[] { 0x80, payloadType, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1 });
            pcap.Write(payload);
        }

        [Fact]
        public void TsfArchive_RtpPayloadOfThePcapBecomesTheWavToPlay()
        {
            byte[] mulaw = Enumerable.Range(0, 160).Select(i => (byte)i).ToArray();
            byte[] alaw = Enumerable.Range(96, 160).Select(i => (byte)i).ToArray();
            var pcap = new MemoryStream();
            var writer = new BinaryWriter(pcap);
            writer.Write(0xA1B2C3D4);
            writer.Write(0x00040002);
            writer.Write(0L);
            writer.Write(65535);
            writer.Write(1);
            WriteRtp(writer, 0, mulaw);
            WriteRtp(writer, 18, new byte[20]);
            WriteRtp(writer, 8, alaw);
            // The entry is not named temp.pcap, so createWavFile renames it while it walks the
            // archive.
            using (var zip = new ZipFile())
            {
                zip.Password = ArchivePassword();
                zip.AddEntry("20260101-call.pcap", pcap.ToArray());
                zip.Save(PlayerDir + @"\temp.TSF");
            }

            using (var form = new Form1())
            {
                Assert.True((bool)Call(form, "createWavFile"));
                Assert.Equal(PlayerDir + @"\temp.wav", Field(form, "fullFileName"));
            }
            AssertWav(mulaw.Select(MuLawDecoder.MuLawToLinearSample).Concat(alaw.Select(ALawDecoder.ALawToLinearSample)),
                PlayerDir + @"\temp.wav");
            Assert.False(File.Exists(PlayerDir + @"\temp.TSF"));
            // The zip library extracts into the folder the path names, where backslash is no separator.
            Assert.False(File.Exists(Path.Combine(PlayerDir, "temp.pcap")));
        }

        [Fact]
        public void C12Recording_DecoderWritesTheWavToPlay()
        {
            // Mono starts the decoder only when its literal name is executable and its name with
            // the backslashes turned to slashes exists too.
            string decoder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C12Decode2Wav.exe");
            Directory.CreateDirectory("c:/belreren/vr/Player");
            File.Copy(decoder, "c:/belreren/vr/Player/C12Decode2Wav.exe");
            File.Copy(decoder, PlayerDir + @"\C12Decode2Wav.exe");
            Assert.Equal(0, chmod(PlayerDir + @"\C12Decode2Wav.exe", 0x1ED));
            byte[] mulaw = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(PlayerDir + @"\temp.c12", mulaw);

            using (var form = new Form1())
            {
                Assert.True((bool)Call(form, "createWavFile"));
                Assert.Equal(PlayerDir + @"\temp.wav", Field(form, "fullFileName"));
            }
            AssertWav(mulaw.Select(MuLawDecoder.MuLawToLinearSample), PlayerDir + @"\temp.wav");
            Assert.False(File.Exists(PlayerDir + @"\temp.c12"));
        }

        /// <summary>
        /// The MP3 frames of the file lame writes, read while it may still be writing.
        /// </summary>
        static List<Mp3Frame> Mp3Frames(string mp3)
        {
            var frames = new List<Mp3Frame>();
            if (File.Exists(mp3))
            {
                using (var stream = new FileStream(mp3, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        for (Mp3Frame frame; (frame = Mp3Frame.LoadFromStream(stream)) != null; )
                            frames.Add(frame);
                    }
                    catch (EndOfStreamException)
                    {
                        // The last frame is still being written.
                    }
                }
            }
            return frames;
        }

        [Fact]
        public void TrimToMp3_LameEncodesTheSection()
        {
            // Form1 starts lame.exe from Application.StartupPath, which Mono takes from the
            // process's first argument: while this runs, that names MC.exe in the output folder.
            string[] args = Environment.GetCommandLineArgs();
            string[] program = args.ToArray();
            program[0] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MC.exe");
            mono_runtime_set_main_args(program.Length, program);
            using (var wav = new WaveFileWriter(@"C:\Belreren\VR\Player\Play.wav", new WaveFormat(8000, 16, 1)))
            {
                for (int i = 0; i < 8 * 8000; i++)
                    wav.WriteSample((float)Math.Sin(i / 5.0) / 4);
            }
            string mp3 = Path.Combine(Environment.CurrentDirectory, "section.mp3");
            var form = new Form1();
            try
            {
                form.Show();
                var waveform = (CustomControl1)Field(form, "customControl11");
                waveform.AddSection(waveform.PixelsPerSecond);
                TimeSpan[] section = waveform.Markers();
                double seconds = (section[1] - section[0]).TotalSeconds;

                // The dialog opens on the file type last chosen: MP3.
                ((SaveFileDialog)Field(form, "saveFileDialog1")).FilterIndex = 2;
                Assert.Equal(new[] { "Trim File Saved" }, PlayerJobsTests.Answering(() => Call(form, "ibtnTrim_Click", null, EventArgs.Empty), mp3));
                List<Mp3Frame> frames = Mp3Frames(mp3);
                for (int i = 0; i < 150 && frames.Sum(f => f.SampleCount) < seconds * 22050; i++)
                {
                    Thread.Sleep(200);
                    frames = Mp3Frames(mp3);
                }
                Assert.All(frames, f => Assert.True(f.SampleRate == 22050 && f.ChannelMode == ChannelMode.Mono && f.BitRate == 32000));
                // lame adds a tag frame and its encoder delay and padding: well under 0.2 s.
                Assert.InRange(frames.Sum(f => f.SampleCount) / 22050.0, seconds, seconds + 0.2);
            }
            finally
            {
                Call(form, "StopMedia");
                form.Dispose();
                PlayerJobsTests.ReleaseTimer(form);
                mono_runtime_set_main_args(args.Length, args);
            }
        }
    }
}
