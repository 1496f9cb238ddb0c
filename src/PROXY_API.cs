/*
 * Exposes the native TSIL_PROXY_API.dll library to .NET as static methods, each forwarding to one
 * P/Invoke export and holding no state beyond two constants. Besides debug, path and service calls
 * of the same shape as the message-log wrapper, it has a writer that builds a list of named float
 * tags and sends it. It also has a reader that reports a list length and returns tag names and
 * values by index. Names go out as zero-terminated UTF-8 through StrToByteArray, and values travel
 * as float arrays passed by pointer.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace GarmeLio
{
	public class PROXY_API
	{
        /// <summary>
        /// The wrappers here never test results against these; they return native results directly.
        /// </summary>
        public const int Success = 0;
        public const int Error  = -1;

        /// <summary>
        /// Export names come from the C# method names because no EntryPoint is given. The DLL is
        /// loaded at first use, so a missing file or export shows up on the first call that needs
        /// it.
        /// </summary>
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern void tsil_proxy_set_log_debug(bool _flgLOGdebug);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern void tsil_proxy_set_deep_debug(bool _flgDEEPdebug);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern void tsil_proxy_set_console_debug(bool _flgCONSOLEdebug);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_get_process_id();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern void tsil_proxy_use_tsil32_paths();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern void tsil_proxy_use_tsil64_paths();

        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_service_set_port(int _theSERVICEport);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_service_start();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_service_stop();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_service_clear_heartbeat();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_service_bump_heartbeat();

        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_writer_set_port(int _theWRITERport);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_writer_open([MarshalAs(UnmanagedType.LPArray)]byte[] _lpWRITERhost);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_writer_close();

        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_writer_clear_tag_list();
        /// <summary>
        /// The tag list can be filled two ways. add_tag passes one name with its value, while
        /// add_tag_name and add_tag_values pass names and a value array separately, with the array
        /// length as its own int.
        /// </summary>
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_writer_add_tag([MarshalAs(UnmanagedType.LPArray)]byte[] _lpTAGname,
                                                            float _theTAGvalue);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_writer_add_tag_name([MarshalAs(UnmanagedType.LPArray)]byte[] _lpTAGname);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_writer_add_tag_values(int _theLISTlength,
                                                                   [MarshalAs(UnmanagedType.LPArray)]float[] _lpTAGvalues);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_writer_send_message();

        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_start();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_stop();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_available();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_get_message();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_tag_list_length();
        /// <summary>
        /// The tag reader calls take a list index and an output array, and neither is given the
        /// array's length, so the wrappers' buffer sizes are the only limit on what the native code
        /// can write.
        /// </summary>
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_get_tag_name(int _theLISTindex,
                                                                 [MarshalAs(UnmanagedType.LPArray)]byte[] _lpTAGname);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_get_tag_value(int _theLISTindex,
		                                                          [MarshalAs(UnmanagedType.LPArray)]float[] _lpTAGvalues);
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_get_heartbeat();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_open();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_reader_clear();
        /// <summary>
        /// Both return the native int unchanged; nothing else in this class calls them.
        /// </summary>
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_create_event();
        [DllImport("TSIL_PROXY_API.dll")]
        private static extern int tsil_proxy_open_event();

        /// <summary>
        /// Produces UTF-8 bytes with no byte-order mark, then a terminating zero for the native C
        /// string. An empty string gives the zero alone, and null throws ArgumentNullException.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding=new System.Text.UTF8Encoding();
            byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
            // The trailing zero comes from the array being one byte longer than the encoded text;
            // GetBytes does not write it.
            encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
            return myBYTES;
        }
        /// <summary>
        /// Each debug flag marshals as a 4-byte Win32 BOOL by default.
        /// </summary>
        public static void set_log_debug(bool _b)
        {
            tsil_proxy_set_log_debug(_b);
        }
        public static void set_deep_debug(bool _b)
        {
            tsil_proxy_set_deep_debug(_b);
        }
        public static void set_console_debug(bool _b)
        {
            tsil_proxy_set_console_debug(_b);
        }
        public static int process_id()
        {
            return tsil_proxy_get_process_id();
        }
        public static void use_tsil32_paths()
        {
            tsil_proxy_use_tsil32_paths();
        }
        public static void use_tsil64_paths()
        {
            tsil_proxy_use_tsil64_paths();
        }
        public static int set_service_port(int _theSERVICEport)
        {
            return tsil_proxy_service_set_port(_theSERVICEport);
        }
        public static int service_start()
        {
            return tsil_proxy_service_start();
        }
        public static int service_stop()
        {
            return tsil_proxy_service_stop();
        }
        public static int service_clear_alive_cntr()
        {
            return tsil_proxy_service_clear_heartbeat();
        }
        public static int service_bump_alive_cntr()
        {
            return tsil_proxy_service_bump_heartbeat();
        }
        public static int writer_set_port(int _theWRITERport)
        {
            return tsil_proxy_writer_set_port(_theWRITERport);
        }
        /// <summary>
        /// Only the host is encoded; for "localhost" the native side receives 10 bytes, 9 of text
        /// and the zero.
        /// </summary>
        public static int writer_open(string _lpWRITERhost)
        {
            byte[] h=StrToByteArray(_lpWRITERhost);
            return tsil_proxy_writer_open(h);
        }
        public static int writer_close()
        {
            return tsil_proxy_writer_close();
        }
        public static int writer_clear_tag_list()
        {
            return tsil_proxy_writer_clear_tag_list();
        }
        /// <summary>
        /// The float is passed by value as a 4-byte single. The name is encoded first, so a null
        /// name throws before the native call.
        /// </summary>
        public static int writer_add_tag(string _lpTAGname, float _theTAGvalue)
        {
            byte[] n=StrToByteArray(_lpTAGname);
            return tsil_proxy_writer_add_tag(n, _theTAGvalue);
        }
        public static int writer_add_tag_name(string _lpTAGname)
        {
            byte[] n=StrToByteArray(_lpTAGname);
            return tsil_proxy_writer_add_tag_name(n);
        }
        /// <summary>
        /// The array is passed as a pointer to its first element, and _theLISTlength is not
        /// compared with its Length here; for 3 tags the caller passes 3 and an array of 3 floats.
        /// </summary>
        public static int writer_add_tag_values(int _theLISTlength, float[] _lpTAGvalues)
        {
            return tsil_proxy_writer_add_tag_values(_theLISTlength, _lpTAGvalues);
        }
        public static int writer_send_message()
        {
            return tsil_proxy_writer_send_message();
        }
        public static int reader_get_alive_cntr()
        {
            return tsil_proxy_reader_get_heartbeat();
        }
        public static int reader_open()
        {
            return tsil_proxy_reader_open();
        }
        public static int reader_clear()
        {
            return tsil_proxy_reader_clear();
        }
        public static int reader_start()
        {
            return tsil_proxy_reader_start();
        }
        public static int reader_stop()
        {
            return tsil_proxy_reader_stop();
        }
        public static int reader_available()
        {
            return tsil_proxy_reader_available();
        }
        public static int reader_get_message()
        {
            return tsil_proxy_reader_get_message();
        }
        /// <summary>
        /// Neither reader_get_tag_name nor reader_get_tag_value compares its index with this count
        /// or with any other bound.
        /// </summary>
        public static int reader_tag_list_length()
        {
            return tsil_proxy_reader_tag_list_length();
        }
        /// <summary>
        /// The index is passed through unchecked. The result is read as a byte count: below 1
        /// returns null, otherwise that many bytes of the 4096-byte buffer are decoded as UTF-8,
        /// as the names going out are encoded.
        /// </summary>
        public static string reader_get_tag_name(int _theLISTindex)
        {
            int n=0;
            // A new buffer is made on each call; a count above 4096 makes GetString throw
            // ArgumentOutOfRangeException.
            byte[] buff=new byte[4096];
            string s="null";

            n=tsil_proxy_reader_get_tag_name(_theLISTindex, buff);
            if(n<1) return null;
            s=System.Text.Encoding.UTF8.GetString(buff, 0, n);
            return s;
        }
        public static float reader_get_tag_value(int _theLISTindex)
        {
            // Ten floats are allocated, though only element 0 is read back.
            float[] buff=new float[10];

            // Preset so there is always a value to return: if the native call does not write
            // element 0, 999.99f comes back unchanged.
            buff[0]=999.99f;
            // The native int result is discarded, so the caller gets no status for this read, only
            // the float.
            tsil_proxy_reader_get_tag_value(_theLISTindex, buff);
            return buff[0];
        }
        public static int create_event()
        {
            return tsil_proxy_create_event();
        }
        public static int open_event()
        {
            return tsil_proxy_open_event();
        }
    }
}
