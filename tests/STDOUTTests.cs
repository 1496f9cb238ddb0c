/*
 * Drives a published tag map through static STDOUT calls: Publish loads tag names from a
 * configuration file and creates the map, after which values, update id, status and alive counter
 * are written and read back by index or tag name. File, name and namespace settings are
 * process-wide, so each test sets its own and Publish_a_map restores the local namespace at its
 * end.
 */
using Xunit;

namespace GarmeLio.Tests
{
    public class STDOUTTests
    {
        static void Publish(string name)
        {
            STDOUT.set_configuration_file("data/stdout_tags.txt");
            STDOUT.set_shmem_name(name);
            Assert.Equal(STDOUT.Success, STDOUT.create());
        }

        [Fact]
        public void Publish_a_map()
        {
            // The namespace chosen before create must match at open: the local open below fails,
            // the global one succeeds.
            STDOUT.use_global_namespace();
            Publish("tests_stdout_publish");
            Assert.Equal(STDOUT.Success, STDOUT.update_value(2, 7.5f));
            // The first bump on a new map returns 1, and the alive counter likewise counts from
            // zero after clear_alive_cntr.
            Assert.Equal(1, STDOUT.bump_update_id());
            Assert.Equal(STDOUT.Success, STDOUT.set_status(3));
            STDOUT.bump_alive_cntr();
            Assert.Equal(STDOUT.Success, STDOUT.clear_alive_cntr());
            Assert.Equal(1, STDOUT.bump_alive_cntr());
            Assert.True(STDOUT.size() >= 3 * 4);
            // clear zeroes every value, so the three floats read back as zeros.
            Assert.Equal(STDOUT.Success, STDOUT.clear());
            float[] values = new float[3];
            STDOUT.get_data_values(values, 3);
            Assert.Equal(new float[3], values);
            STDOUT.close();

            STDOUT.use_local_namespace();
            Assert.Equal(STDOUT.Error, STDOUT.open());
            STDOUT.use_global_namespace();
            Assert.Equal(STDOUT.Success, STDOUT.open());
            STDOUT.close();
            STDOUT.use_local_namespace();
        }

        [Fact]
        public void Read_a_map()
        {
            Publish("tests_stdout_read");
            STDOUT.update_value(0, 1.25f);
            STDOUT.update_value(2, -3f);
            STDOUT.bump_update_id();
            STDOUT.set_status(5);
            STDOUT.bump_alive_cntr();
            STDOUT.close();

            // Close does not remove the map, so opening by name here sees what was just written.
            STDOUT.set_shmem_name("tests_stdout_read");
            Assert.Equal(STDOUT.Success, STDOUT.open());
            Assert.Equal(1, STDOUT.is_open());
            Assert.Equal(3, STDOUT.get_num_tags());
            Assert.Equal(1, STDOUT.get_update_id());
            Assert.Equal("Temp", STDOUT.get_tag_name_from_index(1));
            // The last argument turns on case-insensitive matching, so "flow" finds index 2 only
            // when it is true.
            Assert.Equal(2, STDOUT.get_index_from_tag_name("FLOW", false));
            Assert.Equal(STDOUT.Error, STDOUT.get_index_from_tag_name("flow", false));
            Assert.Equal(2, STDOUT.get_index_from_tag_name("flow", true));
            float[] values = new float[3];
            Assert.Equal(3, STDOUT.get_data_values(values, 3));
            // Index 1 was never written and stays 0.
            Assert.Equal(new[] { 1.25f, 0f, -3f }, values);
            Assert.Equal(5, STDOUT.get_status());
            Assert.Equal(1, STDOUT.get_alive_cntr());
            Assert.Equal(STDOUT.Success, STDOUT.close());
            Assert.Equal(0, STDOUT.is_open());
        }

        [Fact]
        public void Errors()
        {
            STDOUT.set_configuration_file("data/no_such_file.txt");
            STDOUT.set_shmem_name("tests_stdout_missing");
            Assert.Equal(STDOUT.Error, STDOUT.create());
            Assert.Equal(STDOUT.Error, STDOUT.open());

            Publish("tests_stdout_errors");
            // Index 3 is past the three configured tags.
            Assert.Equal(STDOUT.Error, STDOUT.get_index_from_tag_name("NOPE", true));
            Assert.Null(STDOUT.get_tag_name_from_index(3));
            Assert.Equal(STDOUT.Error, STDOUT.update_value(3, 1f));
            STDOUT.close();
        }
    }
}
