/*
 * Builds a small .DAT file with two video frames, two audio blocks and a block of unknown id,
 * converts it, and walks the resulting AVI field by field. The walk checks every header figure,
 * the padded movi chunks and the idx1 entries. The helpers write .DAT blocks and read fourCCs,
 * LIST headers, chunks and runs of Int32 values.
 */
using System.IO;
using System.Linq;
using System.Text;
using ConvertRecordFile;
using Xunit;

namespace ConvertRecordFile.Tests
{
    public class AviMakerTests
    {
        [Fact]
        public void ConvertsDatIntoAviBesideIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string dat = Path.Combine(dir, "rec.DAT");
            // A larger stale .avi checks that conversion truncates the old file; without
            // truncation the final length assertion fails.
            File.WriteAllBytes(Path.Combine(dir, "rec.avi"), new byte[5000]);
            // SPS, PPS and an IDR slice (odd size); then a P slice whose payload holds 0x65 away from a start code.
            byte[] idr = { 0, 0, 0, 1, 0x67, 0x42, 0, 0, 0, 1, 0x68, 0xCE, 0, 0, 1, 0x65, 0x88 };
            // 0x41 & 0x1F = 1, a non-IDR slice; the trailing 0x65 follows no start code, so it
            // must not count as IDR.
            byte[] nonIdr = { 0, 0, 0, 1, 0x41, 0x65 };
            byte[] audio1 = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] audio2 = { 9, 10, 11, 12 };
            using (BinaryWriter w = new BinaryWriter(File.Create(dat)))
            {
                // Header: 64 x 48 at 25 fps, 8000 Hz, 2 channels, 16 bits.
                w.Write(64); w.Write(48); w.Write(25); w.Write(8000); w.Write((short)2); w.Write((short)16);
                Block(w, "H264", idr);
                Block(w, "AUDI", audio1);
                // Unknown id, expected to leave no chunk and no index entry.
                Block(w, "JUNK", new byte[] { 7, 7, 7 });
                Block(w, "H264", nonIdr);
                Block(w, "AUDI", audio2);
            }

            new AviMaker().Get_H264Data_AudioData(dat);

            byte[] avi = File.ReadAllBytes(Path.Combine(dir, "rec.avi"));
            BinaryReader r = new BinaryReader(new MemoryStream(avi));
            Expect(r, "RIFF");
            Assert.Equal(avi.Length - 8, r.ReadInt32());
            Expect(r, "AVI ");
            long hdrlEnd = List(r, "hdrl");
            Expect(r, "avih");
            Assert.Equal(56, r.ReadInt32());
            // 40000 microseconds per frame at 25 fps, AVIF_HASINDEX, 2 frames, 2 streams, a buffer
            // size of 17 (the IDR block's length), then width and height.
            Assert.Equal(new[] { 40000, 0, 0, 0x10, 2, 0, 2, 17, 64, 48 }, Ints(r, 10));
            r.ReadBytes(16);

            long strlEnd = List(r, "strl");
            Expect(r, "strh");
            Assert.Equal(56, r.ReadInt32());
            Expect(r, "vids");
            Expect(r, "H264");
            // Scale 1, rate 25, length 2 frames, buffer 17, quality -1, sample size 0; the 8
            // skipped bytes are the frame rectangle.
            Assert.Equal(new[] { 0, 0, 0, 1, 25, 0, 2, 17, -1, 0 }, Ints(r, 10));
            r.ReadBytes(8);
            Expect(r, "strf");
            Assert.Equal(new[] { 40, 40, 64, 48 }, Ints(r, 4));
            Assert.Equal(new short[] { 1, 24 }, new[] { r.ReadInt16(), r.ReadInt16() });
            Expect(r, "H264");
            // Skips the image size (64 * 48 * 3) and 16 zero bytes.
            r.ReadBytes(20);
            Assert.Equal(strlEnd, r.BaseStream.Position);

            strlEnd = List(r, "strl");
            Expect(r, "strh");
            Assert.Equal(56, r.ReadInt32());
            Expect(r, "auds");
            r.ReadBytes(4);
            // Scale is the block align of 4, rate is 8000 * 4 = 32000, and length is (8 + 4) / 4 =
            // 3 sample frames.
            Assert.Equal(new[] { 0, 0, 0, 4, 32000, 0, 3, 17, -1, 4 }, Ints(r, 10));
            r.ReadBytes(8);
            Expect(r, "strf");
            Assert.Equal(16, r.ReadInt32());
            Assert.Equal(new short[] { 1, 2 }, new[] { r.ReadInt16(), r.ReadInt16() });
            Assert.Equal(new[] { 8000, 32000 }, Ints(r, 2));
            Assert.Equal(new short[] { 4, 16 }, new[] { r.ReadInt16(), r.ReadInt16() });
            Assert.Equal(strlEnd, r.BaseStream.Position);
            // The audio strl ends exactly where hdrl does, which confirms the 292, 116 and 92
            // sizes.
            Assert.Equal(hdrlEnd, r.BaseStream.Position);

            long moviEnd = List(r, "movi");
            // Position of the 'movi' code, from which idx1 offsets count.
            long movi = r.BaseStream.Position - 4;
            Chunk(r, "00dc", idr);
            // Pad byte after the 17-byte IDR chunk.
            Assert.Equal(0, r.ReadByte());
            Chunk(r, "01wb", audio1);
            Chunk(r, "00dc", nonIdr);
            Chunk(r, "01wb", audio2);
            Assert.Equal(moviEnd, r.BaseStream.Position);

            Expect(r, "idx1");
            Assert.Equal(64, r.ReadInt32());
            string[] ids = { "00dc", "01wb", "00dc", "01wb" };
            // Flags, offset and size per entry: 4 follows 'movi', then 4 + 8 + 17 + 1 = 30, 30 + 8
            // + 8 = 46 and 46 + 8 + 6 = 60. Only the non-IDR frame lacks the 0x10 keyframe flag.
            int[][] entries = { new[] { 0x10, 4, 17 }, new[] { 0x10, 30, 8 }, new[] { 0, 46, 6 }, new[] { 0x10, 60, 4 } };
            for (int i = 0; i < 4; i++)
            {
                Expect(r, ids[i]);
                Assert.Equal(entries[i], Ints(r, 3));
                // Each offset, added to the 'movi' position, must land on that chunk's id.
                Assert.Equal(ids[i], Encoding.ASCII.GetString(avi, (int)movi + entries[i][1], 4));
            }
            Assert.Equal(avi.Length, r.BaseStream.Position);
        }

        private static void Block(BinaryWriter w, string id, byte[] data)
        {
            w.Write(Encoding.ASCII.GetBytes(id));
            w.Write(data.Length);
            w.Write(data);
        }

        private static void Expect(BinaryReader r, string fourCC)
        {
            Assert.Equal(fourCC, Encoding.ASCII.GetString(r.ReadBytes(4)));
        }

        /// <summary>Reads a LIST header of the given type and returns where the LIST ends.</summary>
        private static long List(BinaryReader r, string type)
        {
            Expect(r, "LIST");
            // The size counts from the type code, which starts right after the size field, so
            // adding the current position gives the end.
            long end = r.ReadInt32() + r.BaseStream.Position;
            Expect(r, type);
            return end;
        }

        private static void Chunk(BinaryReader r, string id, byte[] data)
        {
            Expect(r, id);
            Assert.Equal(data.Length, r.ReadInt32());
            Assert.Equal(data, r.ReadBytes(data.Length));
        }

        private static int[] Ints(BinaryReader r, int count)
        {
            return Enumerable.Range(0, count).Select(i => r.ReadInt32()).ToArray();
        }
    }
}
