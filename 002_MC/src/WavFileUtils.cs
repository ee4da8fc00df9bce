using System;
using NAudio.Wave;

namespace MC
{
    public static class WavFileUtils
    {
        /// <summary>
        /// Writes the sections of source given by markers (start/end pairs, in order) one after
        /// another into destination, in the source's wave format. Positions are rounded down to
        /// whole sample frames.
        /// </summary>
        public static void TrimWavFile(string source, string destination, TimeSpan[] markers)
        {
            using (WaveFileReader reader = new WaveFileReader(source))
            using (WaveFileWriter writer = new WaveFileWriter(destination, reader.WaveFormat))
            {
                int blockAlign = reader.WaveFormat.BlockAlign;
                byte[] buffer = new byte[blockAlign * 1024];
                for (int i = 0; i + 1 < markers.Length; i += 2)
                {
                    long start = ByteOffset(reader, markers[i]);
                    long end = Math.Min(ByteOffset(reader, markers[i + 1]), reader.Length);
                    reader.Position = start;
                    while (reader.Position < end)
                    {
                        int read = reader.Read(buffer, 0, (int)Math.Min(buffer.Length, end - reader.Position));
                        if (read == 0)
                            break;
                        writer.Write(buffer, 0, read);
                    }
                }
            }
        }

        private static long ByteOffset(WaveFileReader reader, TimeSpan time)
        {
            int blockAlign = reader.WaveFormat.BlockAlign;
            return (long)(time.TotalSeconds * reader.WaveFormat.AverageBytesPerSecond) / blockAlign * blockAlign;
        }
    }
}
