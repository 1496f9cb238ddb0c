/*
 * Exposes a native client library to .NET as public static methods, each forwarding its arguments
 * to one imported function and returning that function's result unchanged. No state is held in C#,
 * and the class enforces no call order; whatever the calls share lives behind the native
 * functions. Strings travel inward as zero-terminated UTF-8 byte arrays built by StrToByteArray,
 * and a null configuration path is sent as a null pointer. Tag names travel outward through a
 * fresh 4096-byte buffer, decoded as UTF-8 up to the byte count the native call returns. Float
 * arrays are handed over with a separate item count.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GarmeLio
{
    public class CLIENT
    {
        // These are completion codes
        public const int Success = 0;
        /// <summary>
        /// Callers compare results against these two values; no wrapper checks or maps a native
        /// return code before handing it back.
        /// </summary>
        public const int Error = -1;

        // The methods are static

        // Define which configuration file to use
        // Must be called first
        //
        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_set_startup_url(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray
            );

        /// <summary>
        /// Every import names the same DLL, which the runtime loads and searches for each entry
        /// point on that function's first call, so a missing DLL or export shows up as an exception
        /// at that call.
        /// </summary>
        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_open_local_rfm();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_close_local_rfm();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_super_alive_counter();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_initialize();

        /// <summary>
        /// The flag uses default bool marshalling, a 4-byte Win32 BOOL, so the native side receives
        /// 1 for true and 0 for false; process_messages passes its flag the same way.
        /// </summary>
        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern void tsil_api_set_log_debug(
            bool _b
            );

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_get_log_debug();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_open_shared_memory();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_open_message_queue();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_close_tsil_resources();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_startup();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_process_messages(
            bool _wait
            );

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_set_debug_level(
            int _level
            );

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_debug_level();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_shutdown();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_shutdown_cycle();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_first_time_cycle();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_every_time_cycle();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_normal_cycle();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_debug_cycle(
            int _level
            );

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_build_tag_list();

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_tag_list_length();

        /// <summary>
        /// Byte is blittable, so the array is pinned for the call and passed as a pointer to its
        /// first element, and bytes written by the native side land directly in the caller's
        /// buffer.
        /// </summary>
        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_get_long_tag_name(
            int _theLISTindex,
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpNAMEarray
            );

        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_get_tsil_tag_name(
            int _theLISTindex,
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpNAMEarray
            );

        /// <summary>
        /// The float array is pinned and passed as a pointer in the same way, and the item count
        /// travels as its own argument because a pointer carries no length.
        /// </summary>
        [DllImport("TSIL_CLIENT_API.dll")]
        private static extern int tsil_api_get_real_time_values(
            int _maxARRAYitems,
            [MarshalAs(UnmanagedType.LPArray)] float[] _lpREAL4array
            );


        // Support functions

        public static byte[] StrToByteArray(string str)
        {
            // Produces the UTF-8 bytes of the string and a terminating zero, since the native side
            // reads a C string. A null string throws here, so callers that accept null check for
            // it first.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // Example: "abc" has a byte count of 3, so the array holds 4 bytes and the last one
            // keeps the zero every new array starts with; each non-ASCII character adds its full
            // UTF-8 width to the count.
            byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
            encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
            return myBYTES;
        }

        public static int set_configuration_file(
            string _lpCONFIGurl
            )
        {
            // A null path becomes a null pointer rather than going through StrToByteArray, which
            // would throw ArgumentNullException.
            if (_lpCONFIGurl == null)
                return tsil_api_set_startup_url(null);

            byte[] array = StrToByteArray(_lpCONFIGurl);

            return tsil_api_set_startup_url(array);
        }

        public static int open_local_rfm()
        {
            return tsil_api_open_local_rfm();
        }

        public static int close_local_rfm()
        {
            return tsil_api_close_local_rfm();
        }

        public static int super_alive_counter()
        {
            return tsil_api_super_alive_counter();
        }

        public static int initialize()
        {
            return tsil_api_initialize();
        }

        /// <summary>
        /// The only wrapper here that returns nothing, because its import is declared void.
        /// </summary>
        public static void set_log_debug(
            bool _b
            )
        {
            tsil_api_set_log_debug(_b);
        }

        public static int get_log_debug()
        {
            return tsil_api_get_log_debug();
        }

        public static int open_shared_memory()
        {
            return tsil_api_open_shared_memory();
        }

        public static int open_message_queue()
        {
            return tsil_api_open_message_queue();
        }

        public static int close_tsil_resources()
        {
            return tsil_api_close_tsil_resources();
        }

        public static int startup()
        {
            return tsil_api_startup();
        }

        public static int process_messages(
            bool _wait
            )
        {
            return tsil_api_process_messages(_wait);
        }

        public static int set_debug_level(
            int _level
            )
        {
            return tsil_api_set_debug_level(_level);
        }

        public static int debug_level()
        {
            return tsil_api_debug_level();
        }

        public static int shutdown()
        {
            return tsil_api_shutdown();
        }

        public static int shutdown_cycle()
        {
            return tsil_api_shutdown_cycle();
        }

        public static int first_time_cycle()
        {
            return tsil_api_first_time_cycle();
        }

        public static int every_time_cycle()
        {
            return tsil_api_every_time_cycle();
        }

        public static int normal_cycle()
        {
            return tsil_api_normal_cycle();
        }

        public static int debug_cycle(
            int _level
            )
        {
            return tsil_api_debug_cycle(_level);
        }

        public static int build_tag_list()
        {
            return tsil_api_build_tag_list();
        }

        public static int tag_list_length()
        {
            return tsil_api_tag_list_length();
        }

        public static string get_long_tag_name_from_index(
            int _theLISTindex
            )
        {
            int numBYTESreturned = 0;
            byte[] array = new byte[4096];

            string tag_name = "null";


            // The return value is taken as the count of name bytes written; for a return of 7,
            // bytes 0 to 6 are decoded and the rest of the buffer is ignored.
            numBYTESreturned = tsil_api_get_long_tag_name( _theLISTindex, array );

            // Zero or any negative count gives null, not an empty string, so callers must test for
            // null before using the name.
            if (numBYTESreturned < 1)
                return null;    // No data

            // Convert the bytes returned to a string
            tag_name = System.Text.Encoding.UTF8.GetString(array, 0, numBYTESreturned);

            return tag_name;
        }

        /// <summary>
        /// Follows the same steps as get_long_tag_name_from_index through the tsil tag name import:
        /// a fresh 4096-byte buffer, null for a count below 1, otherwise UTF-8 text of exactly that
        /// many bytes.
        /// </summary>
        public static string get_tsil_tag_name_from_index(
            int _theLISTindex
            )
        {
            int numBYTESreturned = 0;
            byte[] array = new byte[4096];

            string tag_name = "null";


            numBYTESreturned = tsil_api_get_tsil_tag_name( _theLISTindex, array );

            if (numBYTESreturned < 1)
                return null;    // No data

            // Convert the bytes returned to a string
            tag_name = System.Text.Encoding.UTF8.GetString(array, 0, numBYTESreturned);

            return tag_name;
        }

        public static int get_real_time_values(
            int _maxARRAYitems,
            float[] _lpREAL4array
            )
        {
            // The count comes before the array here, matching the import; CVT.real_time_buffer
            // takes the same two values in the opposite order, so the two are easy to mix up.
            return tsil_api_get_real_time_values(_maxARRAYitems, _lpREAL4array);
        }

    }
}
