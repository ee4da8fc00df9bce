// Stand-in for the vendor's C12Decode2Wav.exe (its decoder and the c12 format are not
// available): "C12Decode2Wav.exe /File:<c12> /Dest:<wav>" writes a 16-bit 8 kHz mono PCM
// WAV at /Dest from the bytes of /File taken as 8 kHz G.711 mu-law samples.
using System;
using System.IO;
using System.Linq;

namespace C12Decode2Wav
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string source = Argument(args, "/File:");
            string destination = Argument(args, "/Dest:");
            if (source == null || destination == null)
            {
                Console.Error.WriteLine("usage: C12Decode2Wav.exe /File:<c12> /Dest:<wav>");
                return 1;
            }

            // Mono starts a process by reading its argument string as a shell would, so the
            // backslashes of a Windows path are gone when it arrives here; under Mono such a path
            // is one name in the working folder. A /File naming no file is the name there that
            // reads the same without backslashes, and /Dest goes into the folder /File names.
            if (!File.Exists(source))
            {
                string found = Directory.GetFiles(".").Select(Path.GetFileName)
                    .FirstOrDefault(name => name.Replace("\\", "") == source);
                if (found != null)
                {
                    string folder = found.Substring(0, found.LastIndexOf('\\') + 1);
                    string bare = folder.Replace("\\", "");
                    if (folder.Length > 0 && destination.StartsWith(bare))
                        destination = folder + destination.Substring(bare.Length);
                    source = found;
                }
            }

            try
            {
                byte[] samples = File.ReadAllBytes(source);
                using (BinaryWriter wav = new BinaryWriter(File.Create(destination)))
                {
                    wav.Write("RIFF".ToCharArray());
                    wav.Write(36 + samples.Length * 2);
                    wav.Write("WAVEfmt ".ToCharArray());
                    wav.Write(16);
                    wav.Write((short)1);
                    wav.Write((short)1);
                    wav.Write(8000);
                    wav.Write(16000);
                    wav.Write((short)2);
                    wav.Write((short)16);
                    wav.Write("data".ToCharArray());
                    wav.Write(samples.Length * 2);
                    foreach (byte sample in samples)
                        wav.Write(MuLawToPcm(sample));
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }

        private static string Argument(string[] args, string name)
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(name, StringComparison.OrdinalIgnoreCase));
            return arg == null ? null : arg.Substring(name.Length);
        }

        private static short MuLawToPcm(byte mulaw)
        {
            int u = ~mulaw & 0xFF;
            int t = (((u & 0x0F) << 3) + 0x84) << ((u & 0x70) >> 4);
            return (short)((u & 0x80) != 0 ? 0x84 - t : t - 0x84);
        }
    }
}
