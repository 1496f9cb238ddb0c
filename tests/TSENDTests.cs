/*
 * Runs a TSEND server and client in one process over loopback, each test on its own port. Server
 * calls take the shared Handle, while the tag list, its values, DAS status and last point are set
 * by handle-free calls that the running server serves. A server is opened (ready), then started
 * (running), and each test closes it in finally so the slot is free for the next. Values are
 * exchanged as integers equal to value times the tag's scale factor.
 */
using Xunit;

namespace GarmeLio.Tests
{
    public class TSENDTests
    {
        /// <summary>
        /// Every server call in these tests uses this one slot.
        /// </summary>
        const int Handle = 1;

        /// <summary>
        /// Opens and starts a server, then replaces the tag list with three tags and their current
        /// values, index for index.
        /// </summary>
        static void StartServer(int port)
        {
            Assert.Equal(TSEND.Success, TSEND.open_server(Handle, port, "data/tsend.ini", "data/tsend_setup.txt"));
            Assert.Equal(TSEND.Success, TSEND.start_server(Handle));
            TSEND.clear_tag_list();
            TSEND.add_tag_name("PRESS");
            TSEND.add_tag_name("TEMP");
            TSEND.add_tag_name("FLOW");
            TSEND.update_real_time_values(new[] { 12.34f, -0.5f, 7f }, 3);
        }

        [Fact]
        public void Server_serves_its_tag_list_and_reports_on_it()
        {
            Assert.Equal(TSEND.Success, TSEND.open_server(Handle, 47110, "data/tsend.ini", "data/tsend_setup.txt"));
            // Opening makes the server ready but not running; start_server is a separate step.
            Assert.True(TSEND.server_is_ready(Handle));
            Assert.False(TSEND.server_is_running(Handle));
            // Version 7 and three defined tags come from the files given to open_server.
            Assert.Equal(7, TSEND.setup_version(Handle));
            Assert.Equal(3, TSEND.num_defined_tags(Handle));
            Assert.Equal(2, TSEND.server_os());
            Assert.Equal(TSEND.Success, TSEND.start_server(Handle));
            try
            {
                Assert.True(TSEND.server_is_running(Handle));
                Assert.True(TSEND.server_is_idle(Handle));
                Assert.Equal(TSEND.Success, TSEND.clear_tag_list());
                TSEND.add_tag_name("PRESS");
                TSEND.add_tag_name("FLOW");
                Assert.Equal(2, TSEND.tag_list_length());
                // Unit lookup is case-sensitive unless the last argument is true, so lowercase
                // "flow" matches FLOW only then.
                Assert.Equal(TSEND.Error, TSEND.add_tag_units("gpm", "flow", false));
                Assert.Equal(TSEND.Success, TSEND.add_tag_units("gpm", "flow", true));
                Assert.Equal("FLOW", TSEND.get_tag_name(Handle, 1));
                // PRESS scales by 100 and FLOW by 10; scale_real_to_int turns 1.234 at factor 100
                // into 123.
                Assert.Equal(100, TSEND.get_scale_factor(Handle, 0));
                Assert.Equal(10, TSEND.get_scale_factor(Handle, 1));
                Assert.Equal(123, TSEND.scale_real_to_int(1.234f, 100));
                Assert.Equal(TSEND.Success, TSEND.update_real_time_values(new[] { 1.5f, 2.25f }, 2));
                Assert.Equal(TSEND.Success, TSEND.set_das_status(4));
                Assert.Equal(TSEND.Success, TSEND.set_last_point(99));

                TSEND.open_client("127.0.0.1", "47110");
                Assert.Equal(TSEND.Success, TSEND.client_connect());
                // The server notices the connection on its own schedule, so client_active is
                // polled with WaitFor rather than checked once.
                Assert.True(MSGLOGTests.WaitFor(() => TSEND.client_active(Handle) == 1));
                Assert.False(TSEND.server_is_idle(Handle));
                TSEND.client_request_real_time_data();
                Assert.Equal(1, TSEND.num_data_requests(Handle));
                // Each value comes back times its factor: 1.5 × 100 = 150 for PRESS, and 2.25 × 10
                // = 22.5, returned as 23, for FLOW.
                Assert.Equal(150, TSEND.get_unscaled_data(Handle, 0));
                Assert.Equal(23, TSEND.get_unscaled_data(Handle, 1));
                TSEND.client_close();
                Assert.True(MSGLOGTests.WaitFor(() => TSEND.server_is_idle(Handle)));
                Assert.Equal(0, TSEND.client_active(Handle));
                Assert.Equal(TSEND.Success, TSEND.stop_server(Handle));
                Assert.False(TSEND.server_is_running(Handle));
            }
            finally { TSEND.close_server(Handle); }
            Assert.False(TSEND.server_is_ready(Handle));
        }

        [Fact]
        public void Server_scales_a_tag_list_built_before_it_opens()
        {
            // The tag list is built before open_server, so the factors 100 and 10 must be applied
            // to it when the server opens with its setup file.
            TSEND.clear_tag_list();
            TSEND.add_tag_name("BAR_EGT");
            TSEND.add_tag_name("FLOW");
            Assert.Equal(TSEND.Success, TSEND.open_server(Handle, 47114, "data/tsend.ini", "data/tsend_setup_list.txt"));
            try
            {
                Assert.Equal(100, TSEND.get_scale_factor(Handle, 0));
                Assert.Equal(10, TSEND.get_scale_factor(Handle, 1));
            }
            finally { TSEND.close_server(Handle); }
        }

        [Fact]
        public void Client_reads_the_list_data_and_status()
        {
            StartServer(47111);
            try
            {
                // Status 3 and last point 42 are set now and reach the client only through
                // client_request_das_status.
                TSEND.set_das_status(3);
                TSEND.set_last_point(42);
                Assert.Equal(TSEND.Success, TSEND.open_client("127.0.0.1", "47111"));
                Assert.True(TSEND.client_is_ready());
                Assert.False(TSEND.client_is_active());
                Assert.Equal(TSEND.Success, TSEND.client_connect());
                Assert.True(TSEND.client_is_active());
                // On connect the client receives the three-tag list, including TEMP's scale factor
                // of 1000.
                Assert.Equal(3, TSEND.client_tag_list_length());
                Assert.Equal("TEMP", TSEND.client_get_tag_name(1));
                Assert.Equal(1000f, TSEND.client_get_scale_factor(1));

                TSEND.client_set_big_endian();
                Assert.Equal(TSEND.Success, TSEND.client_request_real_time_data());
                // 1234 is 12.34 × 100 and -500 is -0.5 × 1000; the float read divides 1234 by 100
                // again.
                Assert.Equal(1234, TSEND.client_get_int32_value(0));
                Assert.Equal(-500, TSEND.client_get_int32_value(1));
                Assert.Equal(12.34f, TSEND.client_get_real4_value(0));
                // Only the first value is replaced, so FLOW keeps 7 and reads 70 at factor 10
                // while PRESS reads -1 × 100 = -100.
                TSEND.update_real_time_values(new[] { -1f }, 1);
                TSEND.client_set_little_endian();
                TSEND.client_request_real_time_data();
                Assert.Equal(-100, TSEND.client_get_int32_value(0));
                Assert.Equal(70, TSEND.client_get_int32_value(2));
                Assert.Equal(2, TSEND.client_num_data_requests());

                Assert.Equal(TSEND.Success, TSEND.client_request_das_status());
                Assert.Equal(3, TSEND.client_das_status());
                Assert.Equal(42, TSEND.client_last_point());
                // Termination makes the client inactive at once, but the server's count drops only
                // later, hence WaitFor.
                Assert.Equal(TSEND.Success, TSEND.client_request_termination());
                Assert.False(TSEND.client_is_active());
                Assert.True(MSGLOGTests.WaitFor(() => TSEND.client_active(Handle) == 0));
                Assert.Equal(TSEND.Success, TSEND.client_close());
                Assert.False(TSEND.client_is_ready());

                Assert.Equal(TSEND.Success, TSEND.open_client_alpha("localhost", "47111"));
                Assert.Equal(TSEND.Success, TSEND.client_connect());
                TSEND.client_close();
            }
            finally { TSEND.close_server(Handle); }
        }

        [Fact]
        public void Client_imports_values_into_the_import_service_table()
        {
            TSEND_IMPORT.create_service();
            TSEND_IMPORT.add_tag("IMP1");
            TSEND_IMPORT.add_tag("IMP2");
            StartServer(47112);
            try
            {
                TSEND.open_client("127.0.0.1", "47112");
                Assert.Equal(TSEND.Success, TSEND.client_connect_for_data_import());
                // Both counts are the two tags in the import service table, not the server's
                // three.
                Assert.Equal(2, TSEND.client_request_import_names());
                Assert.Equal(2, TSEND.client_request_import_scale_factors());
                // Channels are added in reverse table order, so channel 0 is IMP2 at table index 1
                // and channel 1 is IMP1 at index 0; that is why 12.34 lands at index 1 and -3 at
                // index 0.
                TSEND.client_add_import_channel("IMP2", 100);
                TSEND.client_add_import_channel("IMP1", 10);
                Assert.Equal(TSEND.Success, TSEND.client_set_import_value(0, 12.34f));
                TSEND.client_set_import_value(1, -3f);
                Assert.Equal(TSEND.Success, TSEND.client_request_import_data());
                Assert.Equal(12.34f, TSEND_IMPORT.get_tag_value(1));
                Assert.Equal(-3f, TSEND_IMPORT.get_tag_value(0));
                TSEND.client_close();
            }
            finally { TSEND.close_server(Handle); TSEND_IMPORT.close_service(); }
        }

        [Fact]
        public void Errors()
        {
            // A missing setup file fails the open and leaves the server not ready, so nothing
            // listens on 47113 and the client connect fails.
            Assert.Equal(TSEND.Error, TSEND.open_server(Handle, 47113, "data/tsend.ini", "data/no_such_setup.txt"));
            Assert.False(TSEND.server_is_ready(Handle));
            TSEND.open_client("127.0.0.1", "47113");
            Assert.Equal(TSEND.Error, TSEND.client_connect());
            TSEND.client_close();

            // The same port serves a normal start afterwards; index 3 is past its three tags.
            StartServer(47113);
            try { Assert.Null(TSEND.get_tag_name(Handle, 3)); }
            finally { TSEND.close_server(Handle); }
        }
    }
}
