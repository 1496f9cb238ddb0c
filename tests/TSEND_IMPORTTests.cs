/*
 * Checks the TSEND_IMPORT helpers: C-style text and number conversions, file copy, starting and
 * killing a local process, sleep, prefixed logging with debug tracing, and an import service table
 * of named floats with version, sequence number and status. The table must be created or opened
 * before use, calls after close return ERR_NOT_OPEN, and its contents outlive close within the
 * process. Debug flags and case sensitivity are global, so tests switch them back off.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GarmeLio.Tests
{
    public class TSEND_IMPORTTests
    {
        [Fact]
        public void Text_and_numbers()
        {
            // Parsing stops at the first non-digit, so "42abc" yields 42.
            Assert.Equal(42, TSEND_IMPORT.atoi("42abc"));
            Assert.Equal(-17, TSEND_IMPORT.ascii_to_int32("-17"));
            Assert.Equal(2.5f, TSEND_IMPORT.ascii_to_real4("2.5"));
            Assert.Equal(1e-3, TSEND_IMPORT.ascii_to_real8("1e-3"));
            Assert.True(TSEND_IMPORT.strcmp("abc", "abd") < 0);
            // strcmp compares case-sensitively, while stricmp ignores case.
            Assert.NotEqual(0, TSEND_IMPORT.strcmp("ABC", "abc"));
            Assert.Equal(0, TSEND_IMPORT.stricmp("ABC", "abc"));
            // Every comma is removed, including the doubled one; split_name and split_value return
            // the parts before and after the separator.
            Assert.Equal("abc", TSEND_IMPORT.remove_char("a,b,,c", ','));
            Assert.Equal("PRESS", TSEND_IMPORT.split_name("PRESS=12.5", '='));
            Assert.Equal("12.5", TSEND_IMPORT.split_value("PRESS=12.5", '='));
            Assert.True(float.IsNaN(TSEND_IMPORT.quiet_nan()));
        }

        [Fact]
        public void Files_and_tasks()
        {
            string source = Path.GetTempFileName(), target = source + ".copy";
            File.WriteAllText(source, "first");
            // The target must not exist so the first copy, with the fail-if-exists flag true,
            // succeeds.
            File.Delete(target);
            Assert.True(TSEND_IMPORT.copy_file(source, target, true));
            Assert.Equal("first", File.ReadAllText(target));
            File.WriteAllText(source, "second");
            // With the flag true an existing target is left as is and false is returned, while
            // false overwrites it.
            Assert.False(TSEND_IMPORT.copy_file(source, target, true));
            Assert.Equal("first", File.ReadAllText(target));
            Assert.True(TSEND_IMPORT.copy_file(source, target, false));
            Assert.Equal("second", File.ReadAllText(target));
            File.Delete(source);
            File.Delete(target);

            // Starts sleep 30 in /tmp and returns its process id; the process must still be
            // running right after.
            int pid = TSEND_IMPORT.start_local_task("sleep", "/tmp", "30", false);
            Assert.True(pid > 0);
            Assert.False(Process.GetProcessById(pid).HasExited);
            Assert.Equal(TSEND_IMPORT.Success, TSEND_IMPORT.kill_local_task(pid));
            // GetProcessById throws ArgumentException for an id with no process, which shows the
            // kill took effect.
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid));

            Assert.Equal(Environment.ProcessId, TSEND_IMPORT.get_process_pid());
            Stopwatch watch = Stopwatch.StartNew();
            TSEND_IMPORT.sleep(100);
            Assert.True(watch.ElapsedMilliseconds >= 95);
        }

        [Fact]
        public void Logging()
        {
            // Each line is the logger name in brackets, the level word and the text, ending in a
            // newline.
            TSEND_IMPORT.define_event_logger("IMPORTTEST");
            string text = NativeOutput.Capture(() =>
            {
                TSEND_IMPORT.log_it("one");
                TSEND_IMPORT.log_error("two");
                TSEND_IMPORT.log_warning("three");
            });
            Assert.Equal("[IMPORTTEST] INFO: one\n[IMPORTTEST] ERROR: two\n[IMPORTTEST] WARNING: three\n", text);

            // With all three debug flags on, create_service, add_tag and kill_local_task print
            // trace text containing the checked phrases.
            TSEND_IMPORT.log_debug(true);
            TSEND_IMPORT.deep_debug(true);
            TSEND_IMPORT.console_debug(true);
            text = NativeOutput.Capture(() =>
            {
                TSEND_IMPORT.create_service();
                TSEND_IMPORT.add_tag("TRACED");
                TSEND_IMPORT.kill_local_task(0);
            });
            Assert.Contains("created", text);
            Assert.Contains("added TRACED", text);
            Assert.Contains("kill task", text);
            TSEND_IMPORT.log_debug(false);
            TSEND_IMPORT.deep_debug(false);
            TSEND_IMPORT.console_debug(false);
            // Once the flags are off, the same kind of calls print nothing.
            Assert.Equal("", NativeOutput.Capture(() => { TSEND_IMPORT.add_tag("QUIET"); TSEND_IMPORT.close_service(); }));
        }

        [Fact]
        public void Import_service_table()
        {
            Assert.Equal(TSEND_IMPORT.Success, TSEND_IMPORT.create_service());
            Assert.Equal(TSEND_IMPORT.Success, TSEND_IMPORT.active_code());
            TSEND_IMPORT.add_tag("PRESS");
            TSEND_IMPORT.add_tag("Temp");
            Assert.Equal(2, TSEND_IMPORT.tag_list_length());
            Assert.Equal("Temp", TSEND_IMPORT.get_tag(1));
            Assert.Equal(TSEND_IMPORT.Success, TSEND_IMPORT.set_value(1, 21.5f));
            TSEND_IMPORT.set_version(3);
            // bump_version adds one and returns the new version, so 3 becomes 4.
            Assert.Equal(4, TSEND_IMPORT.bump_version());
            TSEND_IMPORT.set_sequence_number(9);
            TSEND_IMPORT.set_status(2);
            Assert.Equal(TSEND_IMPORT.Success, TSEND_IMPORT.close_service());
            Assert.Equal(TSEND_IMPORT.ERR_NOT_OPEN, TSEND_IMPORT.active_code());

            // Reopening shows the value, version, sequence number and status written before close.
            Assert.Equal(TSEND_IMPORT.Success, TSEND_IMPORT.open_service());
            Assert.Equal(21.5f, TSEND_IMPORT.get_tag_value(1));
            Assert.Equal(4, TSEND_IMPORT.version());
            Assert.Equal(9, TSEND_IMPORT.sequence_number());
            Assert.Equal(2, TSEND_IMPORT.status());
            // Name lookup is exact while ignore-case is off; the flag is reset to false at the end
            // because it stays set for later tests.
            TSEND_IMPORT.set_ignore_case(false);
            Assert.Equal(1, TSEND_IMPORT.index_at("Temp"));
            Assert.Equal(TSEND_IMPORT.ERR_INVALID_NAME, TSEND_IMPORT.index_at("TEMP"));
            TSEND_IMPORT.set_ignore_case(true);
            Assert.Equal(1, TSEND_IMPORT.index_at("TEMP"));
            TSEND_IMPORT.set_ignore_case(false);
            TSEND_IMPORT.close_service();
        }

        [Fact]
        public void Errors()
        {
            Assert.False(TSEND_IMPORT.copy_file("/no/such/file", Path.GetTempPath() + "never", false));
            Assert.Equal(TSEND_IMPORT.Error, TSEND_IMPORT.start_local_task("no_such_program", "/tmp", "", false));
            TSEND_IMPORT.create_service();
            TSEND_IMPORT.add_tag("ONE");
            Assert.Equal(TSEND_IMPORT.ERR_INVALID_NAME, TSEND_IMPORT.index_at("TWO"));
            // With one tag, index 1 is out of range: get_tag returns null and get_tag_value
            // returns 999.99.
            Assert.Null(TSEND_IMPORT.get_tag(1));
            Assert.Equal(999.99f, TSEND_IMPORT.get_tag_value(1));
            TSEND_IMPORT.close_service();
            // Closing again and the table calls below all return ERR_NOT_OPEN.
            Assert.Equal(TSEND_IMPORT.ERR_NOT_OPEN, TSEND_IMPORT.close_service());
            Assert.Equal(TSEND_IMPORT.ERR_NOT_OPEN, TSEND_IMPORT.add_tag("THREE"));
            Assert.Equal(TSEND_IMPORT.ERR_NOT_OPEN, TSEND_IMPORT.set_version(1));
            Assert.Equal(TSEND_IMPORT.ERR_NOT_OPEN, TSEND_IMPORT.set_value(0, 1f));
            Assert.Equal(TSEND_IMPORT.ERR_NOT_OPEN, TSEND_IMPORT.tag_list_length());
        }
    }
}
