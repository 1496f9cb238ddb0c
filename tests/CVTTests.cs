/*
 * Publishes small current-value tables and checks slot assignment, values, counters, namespaces,
 * read-only opening, logging and error returns. Publish leaves a table open with three named
 * channels in four slots, and tests that need a reader close it and reopen it by name.
 */
using Xunit;

namespace GarmeLio.Tests
{
    public class CVTTests
    {
        static void Publish(string name)
        {
            CVT.use_local_namespace();
            Assert.Equal(CVT.Success, CVT.initialize(name, 4, 2));
            // add_channel returns the slot it used: a free slot is kept and a taken one moves to
            // the next free slot. So PRESS gets 0, TEMP 1 and FLOW 3, leaving slot 2 empty with
            // value 0.
            Assert.Equal(0, CVT.add_channel(0, "PRESS", "psi"));
            Assert.Equal(1, CVT.add_channel(0, "TEMP", null));
            Assert.Equal(3, CVT.add_channel(3, "FLOW", "gpm"));
            Assert.Equal(CVT.Success, CVT.write_data_buffer(new[] { 1.5f, 2.5f, 0f, 4.5f }, 4));
            // After one buffer id bump and two alive bumps, readers see 1 and 2.
            Assert.Equal(1, CVT.bump_buffer_id_value());
            CVT.bump_alive_cntr();
            Assert.Equal(2, CVT.bump_alive_cntr());
        }

        [Fact]
        public void Publish_a_table()
        {
            Publish(null);
            Assert.True(CVT.is_open());
            Assert.Equal(4, CVT.max_channel_count());
            // The table holds more than the 16 bytes of four float values, such as the channel
            // names read back later.
            Assert.True(CVT.size() > 4 * 4);
            Assert.Equal(2, CVT.add_channel(0, "LEVEL", "in"));
            // clear zeroes every value, so the read matches a new all-zero array.
            Assert.Equal(CVT.Success, CVT.clear());
            float[] values = new float[4];
            Assert.Equal(4, CVT.real_time_buffer(values, 4));
            Assert.Equal(new float[4], values);
            CVT.close();
            Assert.False(CVT.is_open());

            // A table made in the global namespace can't be opened from the local one, and the
            // test switches back to local at the end.
            CVT.use_global_namespace();
            Assert.Equal(CVT.Success, CVT.initialize("tests_cvt_global", 2, 0));
            CVT.close();
            CVT.use_local_namespace();
            Assert.Equal(CVT.Error, CVT.open("tests_cvt_global"));
            CVT.use_global_namespace();
            Assert.Equal(CVT.Success, CVT.open("tests_cvt_global"));
            CVT.close();
            CVT.use_local_namespace();
        }

        [Fact]
        public void Read_a_table()
        {
            Publish("tests_cvt_read");
            CVT.close();

            Assert.Equal(CVT.Success, CVT.open_read_only("tests_cvt_read"));
            Assert.Equal(4, CVT.tag_list_length());
            Assert.Equal("PRESS", CVT.get_tag_name(0));
            Assert.Equal("TEMP", CVT.get_tag_name(1));
            // Slot 2 was never filled, so its name is null while FLOW stays at slot 3.
            Assert.Null(CVT.get_tag_name(2));
            Assert.Equal("FLOW", CVT.get_tag_name(3));
            float[] values = new float[4];
            Assert.Equal(4, CVT.real_time_buffer(values, 4));
            Assert.Equal(new[] { 1.5f, 2.5f, 0f, 4.5f }, values);
            Assert.Equal(1, CVT.buffer_id());
            Assert.Equal(2, CVT.alive_cntr());
            // A read-only open rejects writes; reopening with open allows them.
            Assert.Equal(CVT.Error, CVT.write_data_buffer(values, 4));
            Assert.Equal(CVT.Success, CVT.close());

            Assert.Equal(CVT.Success, CVT.open("tests_cvt_read"));
            Assert.Equal(CVT.Success, CVT.write_data_buffer(new[] { 9f }, 1));
            CVT.close();
        }

        [Fact]
        public void Event_log_and_codes()
        {
            CVT.define_event_logger("CVTTEST");
            string text = NativeOutput.Capture(() =>
            {
                CVT.log_it("one");
                CVT.log_error("two");
                CVT.log_warning("three");
            });
            // Each line is the logger name in brackets, the level, a colon and the text.
            Assert.Equal("[CVTTEST] INFO: one\n[CVTTEST] ERROR: two\n[CVTTEST] WARNING: three\n", text);

            CVT.log_debug(true);
            // With debug on, initialize prints DEBUG lines; with it off it prints nothing.
            Assert.Contains("[CVTTEST] DEBUG:", NativeOutput.Capture(() => CVT.initialize("tests_cvt_debug", 1, 0)));
            CVT.log_debug(false);
            Assert.Equal("", NativeOutput.Capture(() => CVT.initialize("tests_cvt_debug", 1, 0)));
            CVT.close();

            Assert.Equal(CVT.Success, CVT.set_error_code(42));
            Assert.Equal(42, CVT.get_error_code());
            Assert.Equal(CVT.Error, CVT.open("tests_cvt_missing"));
            // A failed open leaves a nonzero last error.
            Assert.NotEqual(0, CVT.get_last_error());
        }

        [Fact]
        public void Errors()
        {
            Assert.Equal(CVT.Error, CVT.open("tests_cvt_missing"));
            CVT.initialize("tests_cvt_full", 1, 0);
            Assert.Equal(0, CVT.add_channel(0, "ONE", null));
            // A one-slot table is full after ONE, and slot 5 is out of range; names past the end
            // or below zero are null.
            Assert.Equal(CVT.Error, CVT.add_channel(0, "TWO", null));
            Assert.Equal(CVT.Error, CVT.add_channel(5, "FIVE", null));
            Assert.Null(CVT.get_tag_name(1));
            Assert.Null(CVT.get_tag_name(-1));
            CVT.close();
        }
    }
}
