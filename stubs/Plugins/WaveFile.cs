// Part of the audio stand-ins (Plugin.AudioRecorder, Xam.Plugin.SimpleAudioPlayer): writes and reads WAV files.
using System.IO;
using System.Text;

namespace Plugin.AudioRecorder
{
    /// <summary>
    /// RIFF/WAVE files of PCM sound.
    /// </summary>
    static class WaveFile
    {
        /// <summary>
        /// Writes a 16-bit mono PCM file of silence with this many samples.
        /// </summary>
        public static void WriteSilence(string path, int sampleRate, long samples)
        {
            const short bitsPerSample = 16;
            const short channels = 1;
            int blockAlign = channels * bitsPerSample / 8;
            int dataSize = (int)(samples * blockAlign);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write(channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write(bitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                writer.Write(new byte[dataSize]);
            }
        }

        /// <summary>
        /// Length in seconds of the WAV sound the stream starts with; null if it is not one. Leaves the stream open.
        /// </summary>
        public static double? ReadDuration(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                try
                {
                    if (new string(reader.ReadChars(4)) != "RIFF")
                    {
                        return null;
                    }
                    reader.ReadInt32();
                    if (new string(reader.ReadChars(4)) != "WAVE")
                    {
                        return null;
                    }
                    int byteRate = 0;
                    while (true)
                    {
                        string chunk = new string(reader.ReadChars(4));
                        uint size = reader.ReadUInt32();
                        if (chunk == "fmt ")
                        {
                            reader.ReadBytes(8);
                            byteRate = reader.ReadInt32();
                            reader.ReadBytes((int)size - 12 + (int)(size & 1));
                        }
                        else if (chunk == "data")
                        {
                            return byteRate > 0 ? (double)size / byteRate : (double?)null;
                        }
                        else
                        {
                            reader.ReadBytes((int)(size + (size & 1)));
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                    return null;
                }
            }
        }
    }
}
