/**
  * @file   STDOUT.cs
  * @class  STDOUT
  *
  * @brief  Defines a C# class that provides Windows(TM)
  * Shared Memory interface services {nachos}:
  *
  *     +---------+
  *     |  SHMEM  |                      +--------+
  *     +---------+     +-----------+    |        |
  *     |Lib Calls|<===>|SHMEM API 1|<==>| SHMEM  | ^
  *     +---------+     +-----------+    | Memory | | GROW
  *  +--------+         +-----------+    |(Win OS)| |
  *  |  CALSATIX |<===>    |SHMEM API 2|<==>| Regions| V
  *  +--------+         +-----------+    |        |
  *                     |SHMEM API ...|<==>|        |
  *                     +-------------+    +--------+
  *
  *       THE PROCESS          THE OS
  *     =============  V  ============
  *
  * @section DESCRIPTION
  * This class encapsulates the underlying Windows Shared Memory interfaces
  * and data reading and scaling engines for STDOUT maps.
  *
  * A typical sequence of calls to read the STDOUT map:
  *
  *  1. Discover the STDOUT map name by reading the STDOUT map enivornment variable.
  *  2. Set the STDOUT configuration file, with the name of the discovered map.
  *  3. Set the STDOUT shared memory map name, with the name of the discovered map.
  *  4. Open the STDOUT shared memory map.
  *  5. Get the number of tag channels.
  *  6. Get the update ID counter.
  *  7. Allocate a float array sized as the number of channels from above 5.
  *  8. Convert the tag names from the shared memory map into an array using result from 5 and the tag name 
  *     accessor function.
  *  9. Obtain the engineering values and place them into the float array.
  * 10. Process and render the above data in a display view
  * 11. Close the map
  * 12. Repeat as necessary.
  *
  **/

using System;
using System.Runtime.InteropServices;

namespace GarmeLio {
    /// <summary>
    /// Static wrapper over the output-map API, so each process works with a single map; the calls
    /// are expected to follow the order set name, open, read tags and values, then close.
    /// </summary>
    public class STDOUT {
        public const int Success = 0;
        public const int Error = -1;

        // External DLL import methods:

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_set_configuration_file([MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray);

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_set_shmem_name([MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray);

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern void tsil_stdout_use_global_namespace();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern void tsil_stdout_use_local_namespace();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_create();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_open();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_close();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_clear();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_size();

        // Logical

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern bool tsil_stdout_is_open();

        // Accessors

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_get_status();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_get_num_tags();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_get_update_id();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_bump_update_id();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_set_status( int _theSTATUSvalue );

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_get_alive_cntr();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_clear_alive_cntr();

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_bump_alive_cntr();

        // Tag Channel I/O and Scaling

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_tag_name_from_index(int _theCHANNELidx, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray);

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_get_index_from_tag_name([MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray, bool _flgIGNOREcase);

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_get_data_values( [MarshalAs(UnmanagedType.LPArray)] float[] _lpREAL4array, int _maxARRAYitems);

        [DllImport("TSIL_STDOUT_API.dll")]
        static extern int tsil_stdout_update_value(int _theCHANNELidx, float _theCHANNELvalue);



        // Wrapper Methods

        // Utility method:
        public static byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding=new System.Text.UTF8Encoding();
            byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
            encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
            return myBYTES;
        }


        // Configuration and view mapping sttings:

        public static int set_configuration_file(string _lpCONFIGurl) 
        {
            byte[] _lpCHARarray = StrToByteArray(_lpCONFIGurl);
            return tsil_stdout_set_configuration_file(_lpCHARarray);
        }

        public static int set_shmem_name(string _lpSHMEMname) 
        { 
            byte[] _lpCHARarray = StrToByteArray(_lpSHMEMname);
            return tsil_stdout_set_shmem_name(_lpCHARarray);
        }

        // Memory mapping view:

        public static void use_global_namespace() { tsil_stdout_use_global_namespace(); }
        /// <summary>
        /// Chooses the namespace in which the map name is looked up, so it must be set before
        /// create or open, and a reader has to match the writer's choice.
        /// </summary>
        public static void use_local_namespace() { tsil_stdout_use_local_namespace(); }

        // Create, Open, Close and Clear operations:

        public static int create() { return tsil_stdout_create(); }
        public static int open() { return tsil_stdout_open(); }
        public static int close() { return tsil_stdout_close(); }
        public static int clear() { return tsil_stdout_clear(); }
        public static int size() { return tsil_stdout_size(); }

        // Logical operations:

        public static int is_open() { return tsil_stdout_is_open() ? 1 : 0; }

        // Attribute accessors:

        public static int get_status() { return tsil_stdout_get_status(); }
        public static int get_num_tags() { return tsil_stdout_get_num_tags(); }
        /// <summary>
        /// A reader can compare this counter between polls to tell whether the values have changed
        /// since it last read them.
        /// </summary>
        public static int get_update_id() { return tsil_stdout_get_update_id(); }
        public static int bump_update_id() { return tsil_stdout_bump_update_id(); }

        /// <summary>
        /// The alive counter is separate from the update id and can show that the writer is still
        /// running even when no values change.
        /// </summary>
        public static int get_alive_cntr() { return tsil_stdout_get_alive_cntr(); }
        public static int clear_alive_cntr() { return tsil_stdout_clear_alive_cntr(); }
        public static int bump_alive_cntr() { return tsil_stdout_bump_alive_cntr(); }

        public static int set_status(int _theSTATUSvalue) { return tsil_stdout_set_status( _theSTATUSvalue ); }

        // Tag Channel I/O and Scaling

        public static int get_index_from_tag_name(string _lpTAGname, bool _flgIGNOREcase)
        {
            // The name is sent as UTF-8 bytes with a terminating zero; the flag is passed on so
            // the native side can choose a case-insensitive match.
            byte[] _lpTAGnameCHARarray = StrToByteArray(_lpTAGname);
            return tsil_stdout_get_index_from_tag_name(_lpTAGnameCHARarray, _flgIGNOREcase); 
        }

        /// <summary>
        /// The array must hold at least _maxARRAYitems floats; sizing it from get_num_tags keeps
        /// every channel readable.
        /// </summary>
        public static int get_data_values(float[] _lpREAL4array, int _maxARRAYitems)
        {
            return tsil_stdout_get_data_values(_lpREAL4array, _maxARRAYitems); 
        }

        /// <summary>
        /// The channel index is the same one used by get_tag_name_from_index and
        /// get_index_from_tag_name.
        /// </summary>
        public static int update_value(int _theCHANNELidx, float _theCHANNELvalue) 
        { 
            return tsil_stdout_update_value( _theCHANNELidx, _theCHANNELvalue);
        }

        public static string get_tag_name_from_index(int _theCHANNELidx) 
        {
            int n_stringlength=0;
            // One 4096-byte buffer per call. Unlike the SHMEM reads, no length is passed to the
            // native call, so tag names are assumed to fit within it.
            byte[] ptrCHARstring=new byte[4096];  // Max string buffer size

            string mystring = "null";

            n_stringlength = tsil_stdout_tag_name_from_index(_theCHANNELidx, ptrCHARstring);

            // A returned length below 1 is taken to mean an unknown index or an empty name, and
            // null is returned.
            if (n_stringlength < 1) {
                    return null;
            }
            else {
                // Only the reported byte count is decoded, as UTF-8, so any bytes left over in the
                // buffer are ignored.
                mystring = System.Text.Encoding.UTF8.GetString(ptrCHARstring, 0, n_stringlength);
                return mystring;                    
            }
        }
    }
}
