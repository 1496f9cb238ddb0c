// One short example: a shared memory region, written and read back as SHMEM.cs's header shows.
using System;
using GarmeLio;

// Names and creates a 1024-byte region, writes arrays and strings into it at fixed offsets, reads
// them back, prints them and closes the region.
int[] int32s = { 1, 2, 3, 4, 5, 6, 7, 8 };
float[] real4s = { 0.5f, 1.5f, 2.5f, 3.5f, 4.5f, 5.5f, 6.5f, 7.5f };

SHMEM.set_shmem_name("hello_world");
SHMEM.create(1024);
// Taken as byte offsets with 4-byte values, the fields don't overlap: ints fill 76 to 108, floats
// 108 to 140, the string 144 to 208 and the fixed string 208 to 240.
SHMEM.write_int32_array(76, 8, int32s);
SHMEM.write_real4_array(108, 8, real4s);
SHMEM.write_string(144, 64, "all good men");
SHMEM.write_fixed_length_string(208, 32, "now is the time", "\0");

int[] rdINT32 = new int[8];
float[] rdREAL4 = new float[8];
SHMEM.read_int32_array(76, 8, rdINT32);
SHMEM.read_real4_array(108, 8, rdREAL4);
Console.WriteLine("region bytes: " + SHMEM.bytes_available());
Console.WriteLine("int32 at 76:  " + string.Join(" ", rdINT32));
Console.WriteLine("real4 at 108: " + string.Join(" ", rdREAL4));
Console.WriteLine("string at 144: " + SHMEM.read_string(144, 64));
Console.WriteLine("fixed string at 208: " + SHMEM.read_fixed_string(208, 32, null));
SHMEM.close();
