/*
 * Converts a recorded .DAT file into an AVI beside it, holding an H.264 video stream and a PCM
 * audio stream. Get_H264Data_AudioData reads the .DAT header figures into the fields and has
 * WriteHeaders lay down the RIFF, hdrl and movi headers with zero counts. It then copies each H264
 * and AUDI block into the movi list as 00dc or 01wb chunks, collecting idx1 entries in memory.
 * After appending idx1 it seeks back and calls WriteHeaders again, which now reads the counts and
 * sizes the loop left in the shared fields.
 */
using System;
using System.IO;
using System.Text;

namespace ConvertRecordFile
{
    /// <summary>
    /// .DATファイルのH.264映像フレームと音声を取り出し、同じ場所に同じ名前の.aviファイルを作成します。
    /// </summary>
    public class AviMaker
    {
        /// <summary>
        /// AVIF_HASINDEX in the avih flags says an idx1 index follows movi; AVIIF_KEYFRAME marks an
        /// idx1 entry as a keyframe.
        /// </summary>
        private const int AVIF_HASINDEX = 0x10;
        private const int AVIIF_KEYFRAME = 0x10;

        // Figures of the file being converted; the headers are written once with the counts at
        // zero, then again over the same bytes when the counts are known.
        private int width, height, fps, samplesPerSec, frames, maxChunk;
        private short channels, bitsPerSample;
        private long audioBytes, riffSize, moviSize;

        /// <summary>
        /// Overwrites any .avi of the same name. The input starts with four Int32 figures (width,
        /// height, fps, sample rate) and two Int16 (channels, bits per sample), then blocks of a
        /// 4-byte ASCII id, an Int32 length and that many bytes.
        /// </summary>
        public void Get_H264Data_AudioData(string fileName)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.ChangeExtension(fileName, ".avi"))))
            {
                width = reader.ReadInt32();
                height = reader.ReadInt32();
                fps = reader.ReadInt32();
                samplesPerSec = reader.ReadInt32();
                channels = reader.ReadInt16();
                bitsPerSample = reader.ReadInt16();
                // Reset so a second call on the same instance counts from zero; the first header
                // pass writes these zeros as placeholders.
                frames = maxChunk = 0;
                audioBytes = riffSize = moviSize = 0;
                WriteHeaders(writer);

                // Points at the 'movi' code just written; idx1 offsets count from here, so the
                // first chunk's offset is 4.
                long moviPos = writer.BaseStream.Position - 4;
                MemoryStream index = new MemoryStream();
                BinaryWriter indexWriter = new BinaryWriter(index);
                Stream input = reader.BaseStream;
                while (input.Position < input.Length)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    // A missing length field at the end throws EndOfStreamException from
                    // ReadInt32, while a short final block makes ReadBytes return fewer bytes.
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    string chunkId;
                    int flags = AVIIF_KEYFRAME;
                    if (id == "H264")
                    {
                        chunkId = "00dc";
                        // Only frames with an IDR slice keep the keyframe flag; audio chunks keep
                        // it too.
                        if (!HasIdrSlice(data)) { flags = 0; }
                        frames++;
                    }
                    else if (id == "AUDI")
                    {
                        chunkId = "01wb";
                        audioBytes += data.Length;
                    }
                    else
                    {
                        // The block was already read, so an unknown id is dropped with no chunk
                        // and no index entry.
                        continue;
                    }
                    WriteFourCC(indexWriter, chunkId);
                    indexWriter.Write(flags);
                    // Offset of this chunk's id from 'movi', e.g. 4 for the first chunk, then 4 +
                    // 8 + 17 + 1 = 30 after a 17-byte video chunk.
                    indexWriter.Write((int)(writer.BaseStream.Position - moviPos));
                    indexWriter.Write(data.Length);

                    WriteFourCC(writer, chunkId);
                    writer.Write(data.Length);
                    writer.Write(data);
                    // Chunks start on even offsets, so odd data gets one pad byte that the size
                    // field and the idx1 entry leave out.
                    if (data.Length % 2 == 1) { writer.Write((byte)0); }
                    maxChunk = Math.Max(maxChunk, data.Length);
                }
                // The LIST size counts from the 'movi' code, so it is the distance from moviPos to
                // the end of the last chunk.
                moviSize = writer.BaseStream.Position - moviPos;

                WriteFourCC(writer, "idx1");
                // Each entry is 16 bytes: id, flags, offset and size.
                writer.Write((int)index.Length);
                writer.Write(index.ToArray());
                // The RIFF size leaves out the 'RIFF' code and the size field itself.
                riffSize = writer.BaseStream.Position - 8;

                // Every field WriteHeaders writes has a fixed width, so the second pass covers
                // exactly the same bytes and leaves the chunks after 'movi' intact.
                writer.Seek(0, SeekOrigin.Begin);
                WriteHeaders(writer);
            }
        }

        /// <summary>
        /// RIFF 'AVI 'からLIST 'movi'のIDまでを書き込みます。
        /// </summary>
        private void WriteHeaders(BinaryWriter w)
        {
            // Two channels of 16 bits give 4. A result of zero makes audioBytes / blockAlign throw
            // DivideByZeroException, as an fps of zero does at 1000000 / fps.
            int blockAlign = channels * bitsPerSample / 8;

            WriteFourCC(w, "RIFF");
            w.Write((int)riffSize);
            WriteFourCC(w, "AVI ");
            WriteFourCC(w, "LIST");
            // 292 = 'hdrl' (4) + avih (8 + 56) + video strl LIST (8 + 116) + audio strl LIST (8 +
            // 92); any change to a header layout must update these sizes.
            w.Write(292);
            WriteFourCC(w, "hdrl");

            WriteFourCC(w, "avih");
            w.Write(56);
            // Microseconds per frame, truncated: 25 fps gives 40000.
            w.Write(1000000 / fps);
            w.Write(0);                 // max bytes per second
            w.Write(0);                 // padding granularity
            w.Write(AVIF_HASINDEX);
            w.Write(frames);
            w.Write(0);                 // initial frames
            w.Write(2);                 // streams
            // Largest chunk data size seen, also written as the buffer size in both stream
            // headers.
            w.Write(maxChunk);
            w.Write(width);
            w.Write(height);
            w.Write(new byte[16]);      // reserved

            WriteFourCC(w, "LIST");
            // 116 = 'strl' (4) + strh (8 + 56) + strf (8 + 40).
            w.Write(116);
            WriteFourCC(w, "strl");
            WriteStreamHeader(w, "vids", "H264", 1, fps, frames, 0);
            WriteFourCC(w, "strf");
            w.Write(40);
            w.Write(40);                // BITMAPINFOHEADER size
            w.Write(width);
            w.Write(height);
            w.Write((short)1);          // planes
            w.Write((short)24);         // bits per pixel
            WriteFourCC(w, "H264");
            w.Write(width * height * 3);
            w.Write(new byte[16]);      // pixels per meter, colours used and important

            WriteFourCC(w, "LIST");
            // 92 = 'strl' (4) + strh (8 + 56) + strf (8 + 16).
            w.Write(92);
            WriteFourCC(w, "strl");
            // Rate divided by scale gives samples per second, e.g. 32000 / 4 = 8000. The length is
            // counted in sample frames, so 12 bytes at 4 per frame give 3. The handler is four
            // zero bytes.
            WriteStreamHeader(w, "auds", "\0\0\0\0", blockAlign, samplesPerSec * blockAlign, (int)(audioBytes / blockAlign), blockAlign);
            WriteFourCC(w, "strf");
            w.Write(16);
            w.Write((short)1);          // WAVE_FORMAT_PCM
            w.Write(channels);
            w.Write(samplesPerSec);
            w.Write(samplesPerSec * blockAlign);
            w.Write((short)blockAlign);
            w.Write(bitsPerSample);

            WriteFourCC(w, "LIST");
            w.Write((int)moviSize);
            WriteFourCC(w, "movi");
        }

        /// <summary>
        /// Writes a 64-byte strh chunk: rate divided by scale is frames or samples per second,
        /// length is counted in those units, and the frame rectangle keeps only the low 16 bits of
        /// width and height.
        /// </summary>
        private void WriteStreamHeader(BinaryWriter w, string type, string handler, int scale, int rate, int length, int sampleSize)
        {
            WriteFourCC(w, "strh");
            w.Write(56);
            WriteFourCC(w, type);
            WriteFourCC(w, handler);
            w.Write(0);                 // flags
            w.Write(0);                 // priority and language
            w.Write(0);                 // initial frames
            w.Write(scale);
            w.Write(rate);
            w.Write(0);                 // start
            w.Write(length);
            w.Write(maxChunk);
            w.Write(-1);                // quality: default
            w.Write(sampleSize);
            w.Write((short)0);          // frame rectangle
            w.Write((short)0);
            w.Write((short)width);
            w.Write((short)height);
        }

        /// <summary>
        /// フレームのNALユニットにIDRスライス(タイプ5)があればtrueを返します。
        /// </summary>
        private static bool HasIdrSlice(byte[] frame)
        {
            // Matching the three-byte start code 00 00 01 also finds four-byte ones, since they
            // end in it. The bound stops where no NAL header byte could follow.
            for (int i = 0; i + 3 < frame.Length; i++)
            {
                // 0x65 & 0x1F = 5 marks an IDR slice, while 0x41 gives 1 and 0x67 gives 7.
                if (frame[i] == 0 && frame[i + 1] == 0 && frame[i + 2] == 1 && (frame[i + 3] & 0x1F) == 5)
                {
                    return true;
                }
            }
            return false;
        }

        private static void WriteFourCC(BinaryWriter w, string fourCC)
        {
            // Writes one byte per character. Every caller passes exactly four, which the fixed
            // header sizes rely on.
            w.Write(Encoding.ASCII.GetBytes(fourCC));
        }
    }
}
