/*
 * Tests the proxy service, which carries lists of tag names and float values from a writer to a
 * reader oldest first, along with its heartbeat, event, log file and trace output. StartService
 * stops any running service and starts one on port 47101. It then opens, empties and starts the
 * reader and opens a writer to the loopback address; each test stops the service in a finally.
 */
using System;
using System.IO;
using Xunit;

namespace GarmeLio.Tests
{
    public class PROXYTests
    {
        static void StartService()
        {
            PROXY_API.service_stop();
            Assert.Equal(PROXY_API.Success, PROXY_API.set_service_port(47101));
            Assert.Equal(PROXY_API.Success, PROXY_API.service_start());
            Assert.Equal(PROXY_API.Success, PROXY_API.reader_open());
            PROXY_API.reader_clear();
            PROXY_API.reader_start();
            PROXY_API.writer_set_port(47101);
            Assert.Equal(PROXY_API.Success, PROXY_API.writer_open("127.0.0.1"));
        }

        [Fact]
        public void Service_keeps_its_heartbeat_event_and_log()
        {
            StartService();
            try
            {
                // The event can be opened only after create_event, and after service_stop opening
                // it fails again.
                Assert.Equal(PROXY_API.Error, PROXY_API.open_event());
                Assert.Equal(PROXY_API.Success, PROXY_API.create_event());
                Assert.Equal(PROXY_API.Success, PROXY_API.open_event());
                PROXY_API.service_bump_alive_cntr();
                Assert.Equal(PROXY_API.Success, PROXY_API.service_clear_alive_cntr());
                // Clearing resets the heartbeat, so the next bump returns 1, the value the reader
                // sees.
                Assert.Equal(1, PROXY_API.service_bump_alive_cntr());
                Assert.Equal(1, PROXY_API.reader_get_alive_cntr());
                Assert.Equal(Environment.ProcessId, PROXY_API.process_id());

                string log = Path.Combine(Environment.GetEnvironmentVariable("TMPDIR") ?? "/tmp", "tsil32", "TSIL_PROXY_API.log");
                // The N format gives 32 hex digits with no dashes, and the T prefix starts the
                // unique tag name with a letter.
                string unique = "T" + Guid.NewGuid().ToString("N");
                PROXY_API.use_tsil32_paths();
                PROXY_API.set_console_debug(true);
                PROXY_API.writer_clear_tag_list();
                PROXY_API.writer_add_tag(unique, 2f);
                string text = NativeOutput.Capture(() =>
                {
                    PROXY_API.writer_send_message();
                    Assert.True(MSGLOGTests.WaitFor(() => PROXY_API.reader_available() == 1));
                });
                PROXY_API.set_console_debug(false);
                PROXY_API.use_tsil64_paths();
                // Console and log both show the tag as name=value, with 2f printing as 2.
                Assert.Contains(unique + "=2", text);
                Assert.Contains(unique + "=2", File.ReadAllText(log));

                PROXY_API.set_deep_debug(true);
                // Deep debug traces the bytes sent, and log debug traces a writer open.
                Assert.Contains("send bytes", NativeOutput.Capture(() => PROXY_API.writer_send_message()));
                PROXY_API.set_deep_debug(false);
                PROXY_API.set_log_debug(true);
                Assert.Contains("writer open", NativeOutput.Capture(() => PROXY_API.writer_open("127.0.0.1")));
                PROXY_API.set_log_debug(false);
            }
            finally { PROXY_API.writer_close(); PROXY_API.service_stop(); }
            Assert.Equal(PROXY_API.Error, PROXY_API.open_event());
        }

        [Fact]
        public void Writer_sends_lists_that_the_reader_takes_oldest_first()
        {
            StartService();
            try
            {
                PROXY_API.writer_clear_tag_list();
                PROXY_API.writer_add_tag("A", 1.5f);
                // Names added alone take their values from the next add_tag_values call in order,
                // so B gets 2.5 and C gets -3.5.
                PROXY_API.writer_add_tag_name("B");
                PROXY_API.writer_add_tag_name("C");
                Assert.Equal(PROXY_API.Success, PROXY_API.writer_add_tag_values(2, new[] { 2.5f, -3.5f }));
                Assert.Equal(PROXY_API.Success, PROXY_API.writer_send_message());
                // Clearing between sends means the second message holds only D.
                PROXY_API.writer_clear_tag_list();
                PROXY_API.writer_add_tag("D", 4f);
                PROXY_API.writer_send_message();
                Assert.True(MSGLOGTests.WaitFor(() => PROXY_API.reader_available() == 2));

                Assert.Equal(PROXY_API.Success, PROXY_API.reader_get_message());
                Assert.Equal(3, PROXY_API.reader_tag_list_length());
                Assert.Equal("A", PROXY_API.reader_get_tag_name(0));
                Assert.Equal("C", PROXY_API.reader_get_tag_name(2));
                Assert.Equal(1.5f, PROXY_API.reader_get_tag_value(0));
                Assert.Equal(2.5f, PROXY_API.reader_get_tag_value(1));
                Assert.Equal(-3.5f, PROXY_API.reader_get_tag_value(2));
                PROXY_API.reader_get_message();
                Assert.Equal(1, PROXY_API.reader_tag_list_length());
                Assert.Equal("D", PROXY_API.reader_get_tag_name(0));
                Assert.Equal(PROXY_API.Success, PROXY_API.reader_stop());
            }
            finally { PROXY_API.writer_close(); PROXY_API.service_stop(); }
        }

        [Fact]
        public void Errors()
        {
            StartService();
            try
            {
                PROXY_API.writer_close();
                PROXY_API.writer_add_tag("A", 1f);
                // Tags can still be added after close, but the send fails.
                Assert.Equal(PROXY_API.Error, PROXY_API.writer_send_message());
                Assert.Equal(PROXY_API.Error, PROXY_API.reader_get_message());
                // An index equal to the list length is past the end and gives null; a value read
                // at -1 gives 999.99.
                Assert.Null(PROXY_API.reader_get_tag_name(PROXY_API.reader_tag_list_length()));
                Assert.Equal(999.99f, PROXY_API.reader_get_tag_value(-1));
            }
            finally { PROXY_API.service_stop(); }
        }
    }
}
