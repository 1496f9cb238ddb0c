/*
 * Runs the client against a current-value table, memory device and message log service that each
 * test publishes itself. The tests check its lifecycle, tag list and values, cycles, message
 * handling and error returns. Publish builds that state in order, and Unpublish, called from a
 * finally, shuts the client down before removing what it reads. Errors runs with none of it
 * published.
 */
using Xunit;

namespace GarmeLio.Tests
{
    public class CLIENTTests
    {
        // Publishes what the client reads: the CVT table, the LRFM device and the message log queue.
        static void Publish()
        {
            CVT.use_local_namespace();
            CVT.initialize("tests_client_cvt", 4, 0);
            // Both channels ask for slot 0, and as CVTTests shows, a taken slot moves to the next
            // free one. So TEMP lands in slot 0 and PRESS in slot 1, and the buffer below gives
            // TEMP 70.5 and PRESS 14.7.
            CVT.add_channel(0, "TEMP", "F");
            CVT.add_channel(0, "PRESS", "psi");
            CVT.write_data_buffer(new[] { 70.5f, 14.7f }, 2);
            // One bump, so the client's super alive counter reads 1 right after startup.
            CVT.bump_alive_cntr();
            LRFM_API.create_device(1, 0);
            MSGLOG_API.service_stop();
            Assert.Equal(MSGLOG_API.Success, MSGLOG_API.service_start());
            // The client's tag order and long names, such as PRESS first as Inlet Pressure, differ
            // from the table's, so they come from this file.
            Assert.Equal(CLIENT.Success, CLIENT.set_configuration_file("data/client.cfg"));
        }

        static void Unpublish()
        {
            CLIENT.shutdown();
            MSGLOG_API.service_stop();
            LRFM_API.close_device();
            CVT.close();
        }

        [Fact]
        public void Start_and_stop()
        {
            Publish();
            try
            {
                Assert.Equal(CLIENT.Success, CLIENT.startup());
                Assert.Equal(1, CLIENT.super_alive_counter());
                // The counter read and device close after this both fail, since the resources that
                // startup opened are released here.
                Assert.Equal(CLIENT.Success, CLIENT.close_tsil_resources());
                Assert.Equal(CLIENT.Error, CLIENT.super_alive_counter());
                Assert.Equal(CLIENT.Error, CLIENT.close_local_rfm());

                // The same bring-up done one step at a time: initialize reads the configuration,
                // then the table, device and message queue are opened separately.
                Assert.Equal(CLIENT.Success, CLIENT.initialize());
                Assert.Equal(CLIENT.Success, CLIENT.open_shared_memory());
                Assert.Equal(CLIENT.Success, CLIENT.open_local_rfm());
                Assert.Equal(CLIENT.Success, CLIENT.close_local_rfm());
                Assert.Equal(CLIENT.Success, CLIENT.open_message_queue());
                // With nothing sent, processing yields 0; after shutdown it fails, as does
                // reopening the table.
                Assert.Equal(0, CLIENT.process_messages(false));
                Assert.Equal(CLIENT.Success, CLIENT.shutdown());
                Assert.Equal(CLIENT.Error, CLIENT.process_messages(false));
                Assert.Equal(CLIENT.Error, CLIENT.open_shared_memory());

                CLIENT.set_log_debug(true);
                Assert.Equal(1, CLIENT.get_log_debug());
                // With debug logging on, initialize prints which configuration file it used to
                // standard output, which NativeOutput captures.
                Assert.Contains("configured from data/client.cfg", NativeOutput.Capture(() => CLIENT.initialize()));
                CLIENT.set_log_debug(false);
                Assert.Equal(0, CLIENT.get_log_debug());
                Assert.Equal(CLIENT.Success, CLIENT.set_debug_level(3));
                Assert.Equal(3, CLIENT.debug_level());
            }
            finally { Unpublish(); }
        }

        [Fact]
        public void Tags_and_values()
        {
            Publish();
            try
            {
                CLIENT.startup();
                Assert.Equal(2, CLIENT.build_tag_list());
                Assert.Equal(2, CLIENT.tag_list_length());
                Assert.Equal("Inlet Pressure", CLIENT.get_long_tag_name_from_index(0));
                Assert.Equal("PRESS", CLIENT.get_tsil_tag_name_from_index(0));
                Assert.Equal("Outlet Temperature", CLIENT.get_long_tag_name_from_index(1));
                float[] values = new float[2];
                // Values come back in tag-list order, not table order: PRESS (slot 1, 14.7) first,
                // then TEMP (slot 0, 70.5).
                Assert.Equal(2, CLIENT.get_real_time_values(2, values));
                Assert.Equal(new[] { 14.7f, 70.5f }, values);
                CVT.bump_alive_cntr();
                Assert.Equal(2, CLIENT.super_alive_counter());
            }
            finally { Unpublish(); }
        }

        [Fact]
        public void Cycles_and_messages()
        {
            Publish();
            try
            {
                CLIENT.startup();
                CLIENT.set_debug_level(2);
                // first_time_cycle builds the tag list itself, as the length of 2 with no
                // build_tag_list call shows.
                Assert.Equal(CLIENT.Success, CLIENT.first_time_cycle());
                Assert.Equal(2, CLIENT.tag_list_length());
                // With level 2 set, debug_cycle prints for 2 but not for 3, so it prints only at
                // or below the set level.
                Assert.Contains("Inlet Pressure (PRESS) = 14.7", NativeOutput.Capture(() => CLIENT.debug_cycle(2)));
                Assert.Equal("", NativeOutput.Capture(() => CLIENT.debug_cycle(3)));
                CVT.write_data_buffer(new[] { 71f, 15f }, 2);
                // Each cycle rereads the table: after 71 and 15 are written the output shows PRESS
                // at 15, and after normal_cycle it shows TEMP at 72.
                Assert.Equal(CLIENT.Success, CLIENT.every_time_cycle());
                Assert.Contains("Inlet Pressure (PRESS) = 15", NativeOutput.Capture(() => CLIENT.debug_cycle(1)));
                CVT.write_data_buffer(new[] { 72f, 16f }, 2);
                Assert.Equal(CLIENT.Success, CLIENT.normal_cycle());
                Assert.Contains("Outlet Temperature (TEMP) = 72", NativeOutput.Capture(() => CLIENT.debug_cycle(0)));

                Assert.Equal(0, CLIENT.process_messages(false));
                MSGLOG_API.writer_open("127.0.0.1", "n", "s");
                MSGLOG_API.reader_open();
                MSGLOG_API.writer_send_message(1, 1, "one");
                MSGLOG_API.writer_send_message(1, 2, "two");
                Assert.True(MSGLOGTests.WaitFor(() => MSGLOG_API.reader_available() == 2));
                // process_messages returns how many queued messages it handled: 0 before, 2 after
                // two sends, then 1 with the flag set.
                Assert.Equal(2, CLIENT.process_messages(false));
                MSGLOG_API.writer_send_message(1, 3, "three");
                Assert.Equal(1, CLIENT.process_messages(true));
                MSGLOG_API.writer_close();

                Assert.Equal(CLIENT.Success, CLIENT.shutdown_cycle());
                Assert.Equal(CLIENT.Error, CLIENT.normal_cycle());
            }
            finally { Unpublish(); }
        }

        [Fact]
        public void Errors()
        {
            // A null file is rejected, and initialize fails both with no usable file and with a
            // missing one.
            Assert.Equal(CLIENT.Error, CLIENT.set_configuration_file(null));
            Assert.Equal(CLIENT.Error, CLIENT.initialize());
            CLIENT.set_configuration_file("data/no_such_file.cfg");
            Assert.Equal(CLIENT.Error, CLIENT.initialize());
            CLIENT.set_configuration_file("data/client_no_table.cfg");
            // This file lets initialize succeed while opening the table fails, and tag names are
            // null at index 0 and at -1.
            Assert.Equal(CLIENT.Success, CLIENT.initialize());
            Assert.Equal(CLIENT.Error, CLIENT.open_shared_memory());
            Assert.Null(CLIENT.get_long_tag_name_from_index(0));
            Assert.Null(CLIENT.get_tsil_tag_name_from_index(-1));
        }
    }
}
