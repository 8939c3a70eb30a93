// Stands in for WWUtils.Audio.WAV, outside code that no registry serves, written from its caller
// (FileLoad.LoadAudioFile). The served package NAudio.Core parses the file.
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;

namespace WWUtils.Audio
{
    public class WAV
    {
        /// <summary>The first channel's samples, one per frame.</summary>
        public float[] LeftChannel { get; private set; }
        /// <summary>The number of frames.</summary>
        public int SampleCount { get; private set; }
        public int Frequency { get; private set; }

        public WAV(byte[] wav)
        {
            using (WaveFileReader reader = new WaveFileReader(new MemoryStream(wav)))
            {
                int channels = reader.WaveFormat.Channels;
                ISampleProvider provider = reader.ToSampleProvider();
                List<float> left = new List<float>();
                float[] buffer = new float[channels * 4096];
                int read;
                while ((read = provider.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i += channels)
                    {
                        left.Add(buffer[i]);
                    }
                }
                Frequency = reader.WaveFormat.SampleRate;
                LeftChannel = left.ToArray();
                SampleCount = LeftChannel.Length;
            }
        }
    }
}
