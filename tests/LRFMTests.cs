/*
 * Exercises two wrappers over one memory device: LRFM_API addresses it by byte offset from the
 * start, and USRRFM_API by segment handle and byte offset within a segment listed in a file. The
 * tests write, close, reopen and read back to show the memory survives a close, and they check
 * bounds at both ends. The last test writes through a segment and reads the same bytes through a
 * flat offset.
 */
using Xunit;

namespace GarmeLio.Tests
{
    public class LRFMTests
    {
        [Fact]
        public void Device_round_trips_arrays_at_byte_offsets()
        {
            Assert.Equal(LRFM_API.Success, LRFM_API.create_device(1, 0));
            // The device reports 1 << 20 = 1048576 bytes after this create.
            Assert.Equal(1 << 20, LRFM_API.size());
            Assert.Equal(LRFM_API.Success, LRFM_API.write_int32_array(100, 3, new[] { 7, 8, 9 }));
            Assert.Equal(LRFM_API.Success, LRFM_API.write_real4_array(200, 2, new[] { 1.5f, 2.5f }));
            Assert.Equal(LRFM_API.Success, LRFM_API.write_real8_array(300, 2, new[] { 0.125, -4.0 }));
            // bump adds one to the int32 at byte 104, the second element of the array at 100 (100
            // + 4), so 8 reads back as 9.
            Assert.Equal(LRFM_API.Success, LRFM_API.bump(104));
            LRFM_API.close_device();

            Assert.Equal(LRFM_API.Success, LRFM_API.open_device(0));
            int[] ints = new int[3];
            float[] reals = new float[2];
            double[] doubles = new double[2];
            LRFM_API.read_int32_array(100, 3, ints);
            LRFM_API.read_real4_array(200, 2, reals);
            LRFM_API.read_real8_array(300, 2, doubles);
            Assert.Equal(new[] { 7, 9, 9 }, ints);
            Assert.Equal(new[] { 1.5f, 2.5f }, reals);
            Assert.Equal(new[] { 0.125, -4.0 }, doubles);
            // Two ints from 1048572 need 8 bytes and run 4 past the end; a negative offset also
            // fails.
            Assert.Equal(LRFM_API.Error, LRFM_API.write_int32_array((1 << 20) - 4, 2, new int[2]));
            Assert.Equal(LRFM_API.Error, LRFM_API.read_real8_array(-8, 1, doubles));
            LRFM_API.close_device();
        }

        [Fact]
        public void Segmented_device_addresses_bytes_from_the_segment_start()
        {
            // log_it takes the segment file path here; create_device and the debug calls read
            // segments from it and fail when it is missing.
            USRRFM_API.log_it("data/lrfm_segments.txt");
            Assert.Equal(USRRFM_API.Success, USRRFM_API.create_device());
            // Segment 20 starts at 4096 with 1024 bytes, so the device spans 4096 + 1024 = 5120
            // bytes.
            Assert.Equal(5120, USRRFM_API.size());
            int h = USRRFM_API.get_segment_handle(20);
            Assert.NotEqual(USRRFM_API.Error, h);
            Assert.Equal(USRRFM_API.Error, USRRFM_API.get_segment_handle(99));
            Assert.Equal(1024, USRRFM_API.get_segment_size(h));

            // Offsets count from the segment start and don't overlap: ints 0 to 8, float 8 to 12,
            // double 16 to 24, bytes 24 to 27, int 32 to 36, float 36 to 40, double 40 to 48.
            Assert.Equal(USRRFM_API.Success, USRRFM_API.write_int32_array(h, 0, 2, new[] { 3, 4 }));
            Assert.Equal(USRRFM_API.Success, USRRFM_API.write_real4_array(h, 8, 1, new[] { 0.5f }));
            Assert.Equal(USRRFM_API.Success, USRRFM_API.write_real8_array(h, 16, 1, new[] { 6.25 }));
            Assert.Equal(USRRFM_API.Success, USRRFM_API.write_byte_array(h, 24, 3, new byte[] { 1, 2, 3 }));
            Assert.Equal(USRRFM_API.Success, USRRFM_API.write_int32(h, 32, 11));
            // These single-value overloads write one value instead of an array.
            Assert.Equal(USRRFM_API.Success, USRRFM_API.write_real4_array(h, 36, 1.75f));
            Assert.Equal(USRRFM_API.Success, USRRFM_API.write_real8_array(h, 40, -2.5));
            // bump raises the int at 32 from 11 to 12.
            Assert.Equal(USRRFM_API.Success, USRRFM_API.bump(h, 32));
            USRRFM_API.close_device();

            Assert.Equal(USRRFM_API.Success, USRRFM_API.open_device());
            int[] ints = new int[2];
            float[] reals = new float[1];
            double[] doubles = new double[1];
            byte[] bytes = new byte[3];
            USRRFM_API.read_int32_array(h, 0, 2, ints);
            Assert.Equal(new[] { 3, 4 }, ints);
            USRRFM_API.read_real4_array(h, 8, 1, reals);
            Assert.Equal(0.5f, reals[0]);
            USRRFM_API.read_real8_array(h, 16, 1, doubles);
            Assert.Equal(6.25, doubles[0]);
            USRRFM_API.read_byte_array(h, 24, 3, bytes);
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
            USRRFM_API.read_int32(h, 32, ints);
            Assert.Equal(12, ints[0]);
            USRRFM_API.read_real4_array(h, 36, reals);
            Assert.Equal(1.75f, reals[0]);
            USRRFM_API.read_real8_array(h, 40, doubles);
            Assert.Equal(-2.5, doubles[0]);
            // An int at 1022 would end at 1026, and 25 bytes from 1000 would end at 1025, both
            // past the segment's 1024 bytes.
            Assert.Equal(USRRFM_API.Error, USRRFM_API.write_int32(h, 1022, 1));
            Assert.Equal(USRRFM_API.Error, USRRFM_API.read_byte_array(h, 1000, 25, new byte[25]));
            USRRFM_API.close_device();
        }

        [Fact]
        public void Segmented_device_describes_its_segments_and_traces()
        {
            USRRFM_API.log_it("data/lrfm_segments.txt");
            string text = NativeOutput.Capture(() =>
            {
                Assert.Equal(USRRFM_API.Success, USRRFM_API.debug_offset());
                Assert.Equal(USRRFM_API.Success, USRRFM_API.debug_segment_id_info(20));
                Assert.Equal(USRRFM_API.Error, USRRFM_API.debug_segment_id_info(99));
            });
            // debug_offset lists segments with their offset and size, and debug_segment_id_info
            // prints one segment and fails on an unknown id.
            Assert.Contains("segment 10: offset 0, size 256", text);
            Assert.Contains("segment 20: offset 4096, size 1024", text);

            USRRFM_API.set_log_debug(true);
            USRRFM_API.set_deep_debug(true);
            text = NativeOutput.Capture(() =>
            {
                USRRFM_API.create_device();
                USRRFM_API.write_int32(USRRFM_API.get_segment_handle(10), 0, 1);
            });
            Assert.Contains("create device", text);
            // The traced write goes to segment 10, which starts at 0, as 4 bytes at offset 0.
            Assert.Contains("write at 0 4", text);
            USRRFM_API.set_log_debug(false);
            USRRFM_API.set_deep_debug(false);
            Assert.Equal("", NativeOutput.Capture(() => USRRFM_API.write_int32(USRRFM_API.get_segment_handle(10), 0, 1)));
            USRRFM_API.close_device();

            USRRFM_API.log_it("data/no_such_file.txt");
            Assert.Equal(USRRFM_API.Error, USRRFM_API.debug_offset());
            Assert.Equal(USRRFM_API.Error, USRRFM_API.create_device());
        }

        [Fact]
        public void One_device_under_both_wrappers()
        {
            USRRFM_API.log_it("data/lrfm_segments.txt");
            USRRFM_API.create_device();
            USRRFM_API.write_real8_array(USRRFM_API.get_segment_handle(20), 8, 3.5);

            Assert.Equal(LRFM_API.Success, LRFM_API.open_device(0));
            double[] value = new double[1];
            // The segment's own offset plus the offset inside it gives the flat offset: 4096 + 8 =
            // 4104.
            Assert.Equal(LRFM_API.Success, LRFM_API.read_real8_array(4096 + 8, 1, value));
            Assert.Equal(3.5, value[0]);
            LRFM_API.close_device();
            USRRFM_API.close_device();
        }
    }
}
