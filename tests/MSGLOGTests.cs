/*
 * Tests the message log service, where writers send messages with node, source, severity, code and
 * text to a local port, and a reader takes them oldest first from the service's queue. Delivery is
 * waited on with WaitFor, which the client and proxy tests share. StartService sets the port,
 * starts the service, then opens, empties and starts the reader; each test stops the service in a
 * finally. The tests also check the heartbeat counter, the log file, console and trace output, and
 * CVT's DAS messages arriving as log entries.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace GarmeLio.Tests
{
    public class MSGLOGTests
    {
        // Waits up to two seconds for the service to queue what was sent.
        internal static bool WaitFor(Func<bool> condition)
        {
            // 200 tries 10 ms apart give the two seconds, and the condition is checked once more
            // after the loop so a last-moment success counts. A timeout returns false instead of
            // throwing.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
            return condition();
        }

        static void StartService()
        {
            // The port is set before starting, and the writer test sets the same 47100 on its
            // side.
            Assert.Equal(MSGLOG_API.Success, MSGLOG_API.set_service_port(47100));
            Assert.Equal(MSGLOG_API.Success, MSGLOG_API.service_start());
            Assert.Equal(MSGLOG_API.Success, MSGLOG_API.reader_open());
            // Emptying the queue drops anything left from earlier tests, so the counts awaited
            // below start at 0.
            MSGLOG_API.reader_clear();
            MSGLOG_API.reader_start();
        }

        [Fact]
        public void Service_queues_messages_and_keeps_its_heartbeat()
        {
            StartService();
            try
            {
                MSGLOG_API.service_bump_alive_cntr();
                // Clearing resets the heartbeat, so the next bump returns 1, and the reader sees
                // that same value.
                Assert.Equal(MSGLOG_API.Success, MSGLOG_API.service_clear_alive_cntr());
                Assert.Equal(1, MSGLOG_API.service_bump_alive_cntr());
                Assert.Equal(1, MSGLOG_API.reader_get_alive_cntr());
                // The reported id is this test process's own.
                Assert.Equal(Environment.ProcessId, MSGLOG_API.process_id());

                // With tsil32 paths chosen, the log is TSIL_MSGLOG_API.log in a tsil32 folder
                // under TMPDIR, or under /tmp when TMPDIR is unset.
                string log = Path.Combine(Environment.GetEnvironmentVariable("TMPDIR") ?? "/tmp", "tsil32", "TSIL_MSGLOG_API.log");
                // A fresh Guid makes the text unique, so finding it in the log can't match an
                // earlier run.
                string unique = "to the log " + Guid.NewGuid();
                MSGLOG_API.use_tsil32_paths();
                MSGLOG_API.set_console_debug(true);
                MSGLOG_API.writer_open("127.0.0.1", "node1", "src1");
                string text = NativeOutput.Capture(() =>
                {
                    MSGLOG_API.writer_send_message(MSGLOG_API.writer_severity_INFO(), 3, unique);
                    Assert.True(WaitFor(() => MSGLOG_API.reader_available() == 1));
                });
                MSGLOG_API.set_console_debug(false);
                // Restores tsil64 paths after the capture, the setting the other tests run with.
                MSGLOG_API.use_tsil64_paths();
                Assert.Contains("node1 src1", text);
                Assert.Contains(unique, text);
                Assert.Contains(unique, File.ReadAllText(log));

                MSGLOG_API.set_log_debug(true);
                MSGLOG_API.set_deep_debug(true);
                text = NativeOutput.Capture(() => MSGLOG_API.writer_send_message(1, 1, "traced"));
                Assert.Contains("send bytes", text);
                MSGLOG_API.set_log_debug(false);
                MSGLOG_API.set_deep_debug(false);
                // With both debug flags off, the same send prints nothing.
                Assert.Equal("", NativeOutput.Capture(() => MSGLOG_API.writer_send_message(1, 1, "quiet")));
            }
            finally { MSGLOG_API.writer_close(); MSGLOG_API.service_stop(); }
        }

        [Fact]
        public void Writer_delivers_its_fields_and_honours_its_settings()
        {
            StartService();
            try
            {
                int[] severities = { MSGLOG_API.writer_severity_DEBUG(), MSGLOG_API.writer_severity_INFO(),
                                     MSGLOG_API.writer_severity_WARNING(), MSGLOG_API.writer_severity_ERROR() };
                Assert.Equal(4, new System.Collections.Generic.HashSet<int>(severities).Count);

                Assert.Equal(MSGLOG_API.Success, MSGLOG_API.writer_set_port(47100));
                Assert.Equal(MSGLOG_API.Success, MSGLOG_API.writer_open("localhost", "node1", "src1"));
                Assert.Equal(MSGLOG_API.Success, MSGLOG_API.writer_send_message(severities[2], 17, "pressure high"));
                // The new node and source apply only to later messages; the first one read still
                // carries node1 and src1.
                MSGLOG_API.writer_set_node("node2");
                MSGLOG_API.writer_set_source("src2");
                // Return mode 1 makes a send answer the set return code, 5, instead of Success;
                // mode 0 is restored right after.
                MSGLOG_API.writer_set_return_code(5);
                MSGLOG_API.writer_set_return_mode(1);
                Assert.Equal(5, MSGLOG_API.writer_send_message(severities[3], 18, "pressure lost"));
                MSGLOG_API.writer_set_return_mode(0);
                Assert.True(WaitFor(() => MSGLOG_API.reader_available() == 2));

                Assert.Equal(MSGLOG_API.Success, MSGLOG_API.reader_get_message());
                Assert.Equal("node1", MSGLOG_API.reader_get_node());
                Assert.Equal("src1", MSGLOG_API.reader_get_source());
                Assert.Equal("pressure high", MSGLOG_API.reader_get_text());
                Assert.Equal(severities[2], MSGLOG_API.reader_get_severity());
                Assert.Equal(17, MSGLOG_API.reader_get_code());
                Assert.Equal(MSGLOG_API.Success, MSGLOG_API.reader_get_message());
                Assert.Equal("node2", MSGLOG_API.reader_get_node());
                Assert.Equal("src2", MSGLOG_API.reader_get_source());
                Assert.Equal(severities[3], MSGLOG_API.reader_get_severity());

                Assert.Equal(MSGLOG_API.Success, MSGLOG_API.writer_close());
                // Once the writer is closed, its sends fail.
                Assert.Equal(MSGLOG_API.Error, MSGLOG_API.writer_send_message(severities[1], 1, "closed"));
            }
            finally { MSGLOG_API.service_stop(); }
        }

        [Fact]
        public void Reader_takes_the_oldest_and_answers_Error_when_none()
        {
            MSGLOG_API.service_stop();
            // With the service stopped, the reader has nothing to open and fails.
            Assert.Equal(MSGLOG_API.Error, MSGLOG_API.reader_open());
            StartService();
            try
            {
                MSGLOG_API.writer_open("127.0.0.1", "n", "s");
                MSGLOG_API.writer_send_message(1, 1, "first");
                MSGLOG_API.writer_send_message(1, 2, "second");
                Assert.True(WaitFor(() => MSGLOG_API.reader_available() == 2));
                MSGLOG_API.reader_stop();
                // A stopped reader hands out nothing even with two messages queued; started again,
                // it yields the oldest, first, and one remains.
                Assert.Equal(MSGLOG_API.Error, MSGLOG_API.reader_get_message());
                MSGLOG_API.reader_start();
                MSGLOG_API.reader_get_message();
                Assert.Equal("first", MSGLOG_API.reader_get_text());
                Assert.Equal(1, MSGLOG_API.reader_available());
                Assert.Equal(MSGLOG_API.Success, MSGLOG_API.reader_clear());
                Assert.Equal(0, MSGLOG_API.reader_available());
                // After clearing, taking a message fails on the empty queue.
                Assert.Equal(MSGLOG_API.Error, MSGLOG_API.reader_get_message());
            }
            finally { MSGLOG_API.writer_close(); MSGLOG_API.service_stop(); }
        }

        [Fact]
        public void CVT_DAS_messages_reach_the_message_log()
        {
            StartService();
            try
            {
                // The name given to das_message_open becomes the source of each message sent.
                Assert.Equal(CVT.Success, CVT.das_message_open("DAS1"));
                CVT.das_message_log_info_to_Das("info text", 101);
                CVT.das_message_log_warning_to_Das("warning text", 102);
                CVT.das_message_log_error_to_Das("error text", 103);
                CVT.das_message_log_debug_to_Das("debug text", 104);
                Assert.Equal(CVT.Success, CVT.das_message_close());
                // After close a send fails and queues nothing, so the awaited count stays at 4.
                Assert.Equal(CVT.Error, CVT.das_message_log_info_to_Das("closed", 105));
                Assert.True(WaitFor(() => MSGLOG_API.reader_available() == 4));

                // Each DAS log call maps to its own severity, and messages come out in send order
                // with codes 101 to 104.
                int[] severities = { MSGLOG_API.writer_severity_INFO(), MSGLOG_API.writer_severity_WARNING(),
                                     MSGLOG_API.writer_severity_ERROR(), MSGLOG_API.writer_severity_DEBUG() };
                string[] texts = { "info text", "warning text", "error text", "debug text" };
                for (int i = 0; i < 4; i++)
                {
                    MSGLOG_API.reader_get_message();
                    Assert.Equal("DAS1", MSGLOG_API.reader_get_source());
                    Assert.Equal(severities[i], MSGLOG_API.reader_get_severity());
                    Assert.Equal(101 + i, MSGLOG_API.reader_get_code());
                    Assert.Equal(texts[i], MSGLOG_API.reader_get_text());
                }
            }
            finally { MSGLOG_API.service_stop(); }
        }
    }
}
