/*
 * Wraps a native library whose calls take a block name, channel tag IDs with name and unit
 * strings, float data buffers, log texts and event codes, and exposes each import as one public
 * static method. Strings become zero-terminated UTF-8 through StrToByteArray. Only the block name
 * and the channel units may be null, and a null there is sent as a null pointer. Float arrays are
 * pinned and passed with an explicit item count, and get_tag_name reads names back through a
 * 256-byte buffer. Most wrappers return the native int unchanged, but log_it, log_error and
 * log_warning drop it, and C# keeps no state or call order.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GarmeLio
{
    public class CVT
    {
        // These are completion codes
        public const int Success = 0;
        /// <summary>
        /// As in CLIENT, these are values for callers to compare against; no wrapper here checks a
        /// result before returning it.
        /// </summary>
        public const int Error = -1;


        // These are internal routines provided by the CALSATIX API

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_get_last_error();

        /// <summary>
        /// Declared void, so define_event_logger has no completion code to pass back.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern void tsil_cvt_shmem_define_evt_log(
            [MarshalAs(UnmanagedType.LPArray)] byte[] lpLOGTag
            );

        /// <summary>
        /// This import and the two below return an int, but log_it, log_error and log_warning
        /// discard it.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_log_it(
            [MarshalAs(UnmanagedType.LPArray)] byte[] log_message
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_log_error(
            [MarshalAs(UnmanagedType.LPArray)] byte[] log_message
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_log_warning(
            [MarshalAs(UnmanagedType.LPArray)] byte[] log_message
            );

        /// <summary>
        /// Default bool marshalling sends the flag as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern void tsil_cvt_shmem_log_debug(
            bool _b
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_set_error_code(
            int _theERRORcode
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_last_error();

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_clear();

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_size();

        /// <summary>
        /// The bool result is read as a 4-byte BOOL, so any nonzero native value becomes true.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern bool tsil_cvt_shmem_is_open();

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern void tsil_cvt_shmem_use_global_namespace();

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern void tsil_cvt_shmem_use_local_namespace();

        /// <summary>
        /// The name pointer comes first, then the maximum channel count and the header item count,
        /// passed as plain ints with no range check in the wrapper.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_initialize(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpSHMEMname,
            int _maxCHANNELcount,
            int _numHEADERitems
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_max_channel_count();

        /// <summary>
        /// The units pointer may arrive null from add_channel; the name pointer is always a real
        /// array because the wrapper converts the name in both branches.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_add_channel(
            int _theTAGid,
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpNAMEstring,
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpUNITSstring
            );

        /// <summary>
        /// The array is pinned for the call and the count travels separately, since the pointer
        /// carries no length.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_write_data_buffer(
            [MarshalAs(UnmanagedType.LPArray)] float[] _lpDATAbuffer,
            int _numDATAitems
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_bump_buffer_id_value();

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_bump_alive_cntr();

        /// <summary>
        /// open and open_read_only share this shape; the two wrappers differ only in which import
        /// they call.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_open(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpSHMEMname
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_open_read_only(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpSHMEMname
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_close();

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_tag_list_length();

        /// <summary>
        /// The tag name bytes are written into the caller's pinned buffer, and the return value is
        /// taken as their count.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_get_tag_name(
            int _theLISTindex,
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpTAGname
            );

        /// <summary>
        /// The array comes before the count here, the reverse of CLIENT's real-time import.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_real_time_buffer(
            [MarshalAs(UnmanagedType.LPArray)] float[] lpREAL4array,
            int numARRAYitems
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_buffer_id();

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_shmem_alive_cntr();

        /// <summary>
        /// The source tag is converted without a null check, so das_message_open throws on null
        /// before reaching this import.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_das_message_open(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpSOURCEtag
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_das_message_close();

        /// <summary>
        /// The four DAS log imports share one shape: message bytes plus an event code passed
        /// through as given.
        /// </summary>
        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_das_message_log_info_to_Das(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpMESSAGEtext,
            int _theEVENTcode
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_das_message_log_warning_to_Das(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpMESSAGEtext,
            int _theEVENTcode
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_das_message_log_error_to_Das(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpMESSAGEtext,
            int _theEVENTcode
            );

        [DllImport("TSIL_CVTSHM_API.dll")]
        private static extern int tsil_cvt_das_message_log_debug_to_Das(
            [MarshalAs(UnmanagedType.LPArray)] byte[] _lpMESSAGEtext,
            int _theEVENTcode
            );


        // Utility methods

        public static byte[] StrToByteArray(string str)
        {
            // Produces UTF-8 bytes and a terminating zero for the native C string. A null string
            // throws, so only initialize, open and open_read_only accept a null name.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // Example: "é" is one char but two UTF-8 bytes, so the array is 3 bytes long; GetBytes
            // is given the char count 1, writes 2 bytes, and index 2 stays zero.
            byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
            encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
            return myBYTES;
        }


        // Wrapper methods

        public static int get_last_error()
        {
            return tsil_cvt_shmem_get_last_error();
        }

        public static void define_event_logger(
            string _lpLOGtag
            )
        {
            // A null tag throws ArgumentNullException in StrToByteArray, before any native call.
            byte[] array = StrToByteArray(_lpLOGtag);

            tsil_cvt_shmem_define_evt_log(array);
        }

        public static void log_it(
            string _text
            )
        {
            // The native int is discarded, so a failed log call is invisible to callers of log_it.
            byte[] array = StrToByteArray(_text);

            tsil_cvt_shmem_log_it(array);
        }

        public static void log_error(
            string _text
            )
        {
            // Follows the same path as log_it: null text throws first, and the native result is
            // dropped.
            byte[] array = StrToByteArray(_text);

            tsil_cvt_shmem_log_error(array);
        }

        public static void log_warning(
            string _text
            )
        {
            // Identical to log_error except for the import it calls.
            byte[] array = StrToByteArray(_text);

            tsil_cvt_shmem_log_warning(array);
        }

        public static void log_debug(
            bool _b
            )
        {
            tsil_cvt_shmem_log_debug(_b);
        }

        public static int set_error_code(
            int _theERRORcode
            )
        {
            return tsil_cvt_shmem_set_error_code(_theERRORcode);
        }

        public static int get_error_code()
        {
            // Calls tsil_cvt_shmem_last_error, not the get_last_error import; despite the similar
            // names, get_error_code and get_last_error reach different native functions.
            return tsil_cvt_shmem_last_error();
        }

        public static int clear()
        {
            return tsil_cvt_shmem_clear();
        }

        public static int size()
        {
            return tsil_cvt_shmem_size();
        }

        public static bool is_open()
        {
            return tsil_cvt_shmem_is_open();
        }

        public static void use_global_namespace()
        {
            tsil_cvt_shmem_use_global_namespace();
        }

        public static void use_local_namespace()
        {
            tsil_cvt_shmem_use_local_namespace();
        }

        public static int initialize(
            string _lpSHMEMname,
            int _maxCHANNELcount,
            int _numHEADERitems
            )
        {
            if (_lpSHMEMname == null)
            {
                // A null name skips StrToByteArray, which would throw, and reaches the native call
                // as a null pointer; the counts pass through either way.
                return tsil_cvt_shmem_initialize(null, _maxCHANNELcount, _numHEADERitems);
            }

            byte[] array = StrToByteArray(_lpSHMEMname);

            return tsil_cvt_shmem_initialize(array, _maxCHANNELcount, _numHEADERitems);
        }

        public static int max_channel_count()
        {
            return tsil_cvt_shmem_max_channel_count();
        }

        // Use the "kickoff" of 0 to force the first available channel
        // If null units are specified, then no unit string is added to the SHMEM
        public static int add_channel(
            int _theTAGid,
            string _lpNAMEstring,
            string _lpUNITSstring
            )
        {
            // Both branches convert the name, so a null name throws here whatever the units; only
            // the units decide whether a null pointer is sent.
            if (_lpUNITSstring == null)
            {
                byte[] name = StrToByteArray(_lpNAMEstring);
				
                // Example: add_channel(0, "T1", null) sends the bytes 'T', '1', 0 and a null units
                // pointer, with tag ID 0.
                return tsil_cvt_shmem_add_channel(_theTAGid, name, null);
            }

            byte[] name2 = StrToByteArray(_lpNAMEstring);
            byte[] units = StrToByteArray(_lpUNITSstring);

            // With units given, both strings are separate zero-terminated arrays pinned for the
            // same call.
            return tsil_cvt_shmem_add_channel(_theTAGid, name2, units);
        }


        public static int write_data_buffer(
            float[] _lpDATAbuffer,
            int _numDATAitems
            )
        {
            // The item count goes through as given, independent of the array's Length.
            return tsil_cvt_shmem_write_data_buffer(_lpDATAbuffer, _numDATAitems);
        }

        public static int bump_buffer_id_value()
        {
            return tsil_cvt_shmem_bump_buffer_id_value();
        }

        public static int bump_alive_cntr()
        {
            return tsil_cvt_shmem_bump_alive_cntr();
        }

        public static int open(
            string _lpSHMEMname
            )
        {
            if (_lpSHMEMname == null)
            {
                // Same null handling as initialize: a null pointer instead of a conversion that
                // would throw.
                return tsil_cvt_shmem_open(null);
            }

            byte[] array = StrToByteArray(_lpSHMEMname);

            return tsil_cvt_shmem_open(array);
        }

        public static int open_read_only(
            string _lpSHMEMname
            )
        {
            if (_lpSHMEMname == null)
            {
                // Same null handling as open.
                return tsil_cvt_shmem_open_read_only(null);
            }

            byte[] array = StrToByteArray(_lpSHMEMname);

            return tsil_cvt_shmem_open_read_only(array);
        }

        public static int close()
        {
            return tsil_cvt_shmem_close();
        }

        public static int tag_list_length()
        {
            return tsil_cvt_shmem_tag_list_length();
        }

        public static string get_tag_name(
            int _theLISTindex
            )
        {
            int numBYTESreturned = 0;
            // Allocated per call at 256 bytes, a sixteenth of the 4096 bytes CLIENT uses for its
            // tag names.
            byte[] array = new byte[256];

            string tag_name = "null";


            numBYTESreturned = tsil_cvt_shmem_get_tag_name( _theLISTindex, array );

            // A count of 0 or less gives null rather than an empty string; a count of 12 decodes
            // exactly bytes 0 to 11.
            if (numBYTESreturned < 1)
                return null;    // No data

            // Convert the bytes returned to a string
            tag_name = System.Text.Encoding.UTF8.GetString(array, 0, numBYTESreturned);

            return tag_name;
        }

        public static int real_time_buffer(
            float[] _lpREAL4array,
            int _maxARRAYitems
            )
        {
            // Array then count, matching the import and the reverse of
            // CLIENT.get_real_time_values.
            return tsil_cvt_shmem_real_time_buffer(_lpREAL4array, _maxARRAYitems);
        }

        public static int buffer_id()
        {
            return tsil_cvt_shmem_buffer_id();
        }

        public static int alive_cntr()
        {
            return tsil_cvt_shmem_alive_cntr();
        }

        public static int das_message_open(
            string _lpSOURCEtag
            )
        {
            // The source tag must be non-null; otherwise StrToByteArray throws.
            byte[] array = StrToByteArray(_lpSOURCEtag);

            return tsil_cvt_das_message_open(array);
        }

        public static int das_message_close()
        {
            return tsil_cvt_das_message_close();
        }

        public static int das_message_log_info_to_Das(
            string _lpMESSAGEtext,
            int _theEVENTcode
            )
        {
            byte[] array = StrToByteArray(_lpMESSAGEtext);

            // Unlike log_it and its siblings, the DAS log wrappers return the native int, and the
            // event code goes through unchanged.
            return tsil_cvt_das_message_log_info_to_Das(array, _theEVENTcode);
        }

        public static int das_message_log_warning_to_Das(
            string _lpMESSAGEtext,
            int _theEVENTcode
            )
        {
            byte[] array = StrToByteArray(_lpMESSAGEtext);

            return tsil_cvt_das_message_log_warning_to_Das(array, _theEVENTcode);
        }

        public static int das_message_log_error_to_Das(
            string _lpMESSAGEtext,
            int _theEVENTcode
            )
        {
            byte[] array = StrToByteArray(_lpMESSAGEtext);

            return tsil_cvt_das_message_log_error_to_Das(array, _theEVENTcode);
        }

        public static int das_message_log_debug_to_Das(
            string _lpMESSAGEtext,
            int _theEVENTcode
            )
        {
            byte[] array = StrToByteArray(_lpMESSAGEtext);

            // This is the last of the four DAS wrappers; as in the others, a null message throws
            // before the native call.
            return tsil_cvt_das_message_log_debug_to_Das(array, _theEVENTcode);
        }

    }
}
