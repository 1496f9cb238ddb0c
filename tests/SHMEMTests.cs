/*
 * Exercises a named shared-memory region through static SHMEM calls: each test picks a name,
 * creates a region of a set byte size, reads and writes at byte offsets, and closes it. Reopening
 * the same name must show earlier writes, and failures return SHMEM.Error or null with a nonzero
 * get_last_error.
 */
using Xunit;

// The stand-ins keep process-wide native state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarmeLio.Tests
{
    public class SHMEMTests
    {
        [Fact]
        public void Region_round_trips_arrays_and_is_seen_again_after_open()
        {
            SHMEM.set_shmem_name("tests_region");
            Assert.Equal(SHMEM.Success, SHMEM.create(1024));
            Assert.Equal(1024, SHMEM.bytes_available());
            // Eight 4-byte ints fill bytes 76 to 107, so the floats start at 108.
            Assert.Equal(8, SHMEM.write_int32_array(76, 8, new[] { 1, 2, 3, 4, 5, 6, 7, -8 }));
            Assert.Equal(2, SHMEM.write_real4_array(108, 2, new[] { 1.5f, -2.25f }));
            SHMEM.close();

            // The data must survive close, since open finds it again by name.
            Assert.Equal(SHMEM.Success, SHMEM.open(1024));
            int[] ints = new int[8];
            float[] reals = new float[2];
            Assert.Equal(8, SHMEM.read_int32_array(76, 8, ints));
            Assert.Equal(2, SHMEM.read_real4_array(108, 2, reals));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, -8 }, ints);
            Assert.Equal(new[] { 1.5f, -2.25f }, reals);
            SHMEM.close();
        }

        [Fact]
        public void Strings_round_trip_and_fixed_strings_are_padded()
        {
            SHMEM.set_shmem_name("tests_strings");
            SHMEM.create(512);
            Assert.Equal(SHMEM.Success, SHMEM.write_string(144, 64, "all good men"));
            Assert.Equal("all good men", SHMEM.read_string(144, 64));

            Assert.Equal(SHMEM.Success, SHMEM.write_fixed_length_string(208, 32, "now is the time", "*"));
            // The 15 characters get 17 asterisks to fill the 32-byte field, and read_fixed_string
            // strips them again.
            Assert.Equal("now is the time*****************", SHMEM.read_string(208, 32));
            Assert.Equal("now is the time", SHMEM.read_fixed_string(208, 32, "*"));

            // With a null pad, the shorter text must still read back without the old tail.
            SHMEM.write_fixed_length_string(208, 32, "for all", null);
            Assert.Equal("for all", SHMEM.read_fixed_string(208, 32, null));
            SHMEM.close();
        }

        [Fact]
        public void Errors_set_the_last_error()
        {
            SHMEM.set_shmem_name("tests_never_created");
            Assert.Equal(SHMEM.Error, SHMEM.open(64));
            Assert.NotEqual(0, SHMEM.get_last_error());

            SHMEM.set_shmem_name("tests_small");
            SHMEM.create(64);
            // Ints at 60 need bytes 60 to 67 of a 64-byte region, so the write is out of range, as
            // are a float at 64 and a 4096-byte string.
            Assert.Equal(SHMEM.Error, SHMEM.write_int32_array(60, 2, new int[2]));
            Assert.NotEqual(0, SHMEM.get_last_error());
            Assert.Equal(SHMEM.Error, SHMEM.read_real4_array(64, 1, new float[1]));
            Assert.Null(SHMEM.read_string(0, 4096));
            SHMEM.close();
        }
    }
}
