/*
 * Exposes the native TSIL_MSGLOG_API.dll message-log library to .NET as static methods, each
 * forwarding to one P/Invoke export. Settings, the service, a writer that sends text with a
 * severity and code, and a reader that fetches messages all run on native state, because the class
 * keeps no fields besides two constants. Strings going out are turned by StrToByteArray into
 * zero-terminated UTF-8 byte arrays. Strings coming back are read into 4096-byte buffers and
 * decoded up to the count the native call returns, and integer results are passed back unchanged.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace GarmeLio
{
	public class MSGLOG_API
	{
        /// <summary>
        /// Neither constant is compared with anything in this class; the wrappers return the native
        /// int as it comes, so callers that test against Success or Error rely on the native
        /// library using 0 and -1.
        /// </summary>
        public const int Success = 0;
        public const int Error  = -1;

        /// <summary>
        /// No extern gives an EntryPoint, so each C# name is the export looked up in the DLL and
        /// must match it exactly. The DLL is loaded on the first call, so a missing file or export
        /// shows up then as DllNotFoundException or EntryPointNotFoundException. No
        /// CallingConvention is set, so the platform default applies.
        /// </summary>
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern void tsil_msglog_set_log_debug(bool _flgLOGdebug);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern void tsil_msglog_set_deep_debug(bool _flgDEEPdebug);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern void tsil_msglog_set_console_debug(bool _flgCONSOLEdebug);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_get_process_id();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern void tsil_msglog_use_tsil32_paths();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern void tsil_msglog_use_tsil64_paths();

        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_service_set_port(int _theSERVICEport);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_service_start();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_service_stop();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_service_clear_heartbeat();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_service_bump_heartbeat();

        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_set_port(int _theWRITERport);
        /// <summary>
        /// Byte arrays marshal as a pointer to their first element with no length, so the native
        /// side finds the end of the string only by the zero byte that StrToByteArray appends.
        /// </summary>
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_set_node([MarshalAs(UnmanagedType.LPArray)]byte[] _lpWRITERnode);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_set_source([MarshalAs(UnmanagedType.LPArray)]byte[] _lpWRITERsource);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_set_return_mode(int _theRETURNmode);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_set_return_code(int _theRETURNcode);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_open([MarshalAs(UnmanagedType.LPArray)]byte[] _lpWRITERhost,
                                                          [MarshalAs(UnmanagedType.LPArray)]byte[] _lpWRITERnode,
		                                                  [MarshalAs(UnmanagedType.LPArray)]byte[] _lpWRITERsource);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_close();
        /// <summary>
        /// No severity numbers are defined in this class; these four calls return whatever values
        /// the native library uses, and writer_send_message takes a plain int.
        /// </summary>
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_severity_DEBUG();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_severity_INFO();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_severity_WARNING();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_severity_ERROR();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_writer_send_message(int _theMESSAGEseverity,
                                                                  int _theMESSAGEcode,
		                                                          [MarshalAs(UnmanagedType.LPArray)]byte[] _lpMESSAGEtext);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_open();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_clear();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_get_heartbeat();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_start();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_stop();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_available();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_get_message();
        /// <summary>
        /// These three fill a buffer from the caller and return an int that the wrappers below
        /// treat as the number of bytes written; no buffer size is passed, so the array the wrapper
        /// allocates is the only bound.
        /// </summary>
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_node([MarshalAs(UnmanagedType.LPArray)]byte[] _lpREADERnode);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_source([MarshalAs(UnmanagedType.LPArray)]byte[] _lpREADERsource);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_text([MarshalAs(UnmanagedType.LPArray)]byte[] _lpREADERtext);
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_severity();
        [DllImport("TSIL_MSGLOG_API.dll")]
        private static extern int tsil_msglog_reader_code();

        /// <summary>
        /// Encodes as UTF-8 with no byte-order mark, then a terminating zero for the native C
        /// string, so the array is one byte longer than the encoded length: "node1" gives 6 bytes
        /// and "é" gives 3. An empty string gives the zero alone, and a null string throws
        /// ArgumentNullException before any native call.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding=new System.Text.UTF8Encoding();
            byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
            // A new array is all zeros and GetBytes fills only the first GetByteCount bytes from
            // index 0, so the extra final byte stays zero and becomes the terminator.
            encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
            return myBYTES;
        }
        /// <summary>
        /// A bool parameter marshals by default as a 4-byte Win32 BOOL, 1 for true and 0 for false.
        /// </summary>
        public static void set_log_debug(bool _b)
        {
            tsil_msglog_set_log_debug(_b);
        }
        public static void set_deep_debug(bool _b)
        {
            tsil_msglog_set_deep_debug(_b);
        }
        public static void set_console_debug(bool _b)
        {
            tsil_msglog_set_console_debug(_b);
        }
        public static int process_id()
        {
            return tsil_msglog_get_process_id();
        }
        /// <summary>
        /// These two take and return nothing, so nothing here reports whether the switch took
        /// effect.
        /// </summary>
        public static void use_tsil32_paths()
        {
            tsil_msglog_use_tsil32_paths();
        }
        public static void use_tsil64_paths()
        {
            tsil_msglog_use_tsil64_paths();
        }
        public static int set_service_port(int _theSERVICEport)
        {
            return tsil_msglog_service_set_port(_theSERVICEport);
        }
        public static int service_start()
        {
            return tsil_msglog_service_start();
        }
        public static int service_stop()
        {
            return tsil_msglog_service_stop();
        }
        /// <summary>
        /// The alive_cntr wrappers here, and reader_get_alive_cntr, forward to the heartbeat
        /// exports; only the public name differs.
        /// </summary>
        public static int service_clear_alive_cntr()
        {
            return tsil_msglog_service_clear_heartbeat();
        }
        public static int service_bump_alive_cntr()
        {
            return tsil_msglog_service_bump_heartbeat();
        }
        public static int writer_set_port(int _theWRITERport)
        {
            return tsil_msglog_writer_set_port(_theWRITERport);
        }
        public static int writer_set_node(string _lpWRITERnode)
        {
            byte[] n=StrToByteArray(_lpWRITERnode);
            return tsil_msglog_writer_set_node(n);
        }
        public static int writer_set_source(string _lpWRITERsource)
        {
            byte[] s=StrToByteArray(_lpWRITERsource);
            return tsil_msglog_writer_set_source(s);
        }
        public static int writer_set_return_mode(int _theRETURNmode)
        {
            return tsil_msglog_writer_set_return_mode(_theRETURNmode);
        }
        public static int writer_set_return_code(int _theRETURNcode)
        {
            return tsil_msglog_writer_set_return_code(_theRETURNcode);
        }
        /// <summary>
        /// All three strings are encoded in the order host, node, source before the single native
        /// call, so a null in any of them throws and the native open is never reached.
        /// </summary>
        public static int writer_open(string _lpWRITERhost, string _lpWRITERnode, string _lpWRITERsource)
        {
            byte[] h=StrToByteArray(_lpWRITERhost);
            byte[] n=StrToByteArray(_lpWRITERnode);
            byte[] s=StrToByteArray(_lpWRITERsource);
            return tsil_msglog_writer_open(h, n, s);
        }
        public static int writer_close()
        {
            return tsil_msglog_writer_close();
        }
        public static int writer_severity_DEBUG()
        {
            return tsil_msglog_writer_severity_DEBUG();
        }
        public static int writer_severity_INFO()
        {
            return tsil_msglog_writer_severity_INFO();
        }
        public static int writer_severity_WARNING()
        {
            return tsil_msglog_writer_severity_WARNING();
        }
        public static int writer_severity_ERROR()
        {
            return tsil_msglog_writer_severity_ERROR();
        }
        /// <summary>
        /// Severity and code go through as plain ints with no range check here. Only the text is
        /// converted; for example "Disk full" becomes 10 bytes including the terminator.
        /// </summary>
        public static int writer_send_message(int _theMESSAGEseverity, int _theMESSAGEcode, string _lpMESSAGEtext)
        {
            byte[] m=StrToByteArray(_lpMESSAGEtext);
            return tsil_msglog_writer_send_message(_theMESSAGEseverity, _theMESSAGEcode, m);
        }
        public static int reader_open()
        {
            return tsil_msglog_reader_open();
        }
        public static int reader_clear()
        {
            return tsil_msglog_reader_clear();
        }
        public static int reader_get_alive_cntr()
        {
            return tsil_msglog_reader_get_heartbeat();
        }
        public static int reader_start()
        {
            return tsil_msglog_reader_start();
        }
        public static int reader_stop()
        {
            return tsil_msglog_reader_stop();
        }
        public static int reader_available()
        {
            return tsil_msglog_reader_available();
        }
        /// <summary>
        /// The node, source, text, severity and code getters below take no message argument, so
        /// which message they describe is decided by native state and not by anything passed from
        /// here.
        /// </summary>
        public static int reader_get_message()
        {
            return tsil_msglog_reader_get_message();
        }
        public static string reader_get_node()
        {
            int n=0;
            // A new buffer is made on every call, so no bytes carry over from an earlier message.
            byte[] buff=new byte[4096];
            string s="null";

            n=tsil_msglog_reader_node(buff);
            // Any result below 1 gives null, so the caller cannot tell a failure such as -1 from a
            // zero-length result. A result above 4096 would make GetString throw
            // ArgumentOutOfRangeException.
            if(n<1) return null;
            // Decoded as UTF-8, as the strings going out are encoded. For example, n=5 decodes the
            // first 5 bytes of the buffer and ignores the rest.
            s=System.Text.Encoding.UTF8.GetString(buff, 0, n);
            return s;
        }
        /// <summary>
        /// Works just as reader_get_node does, with the same 4096-byte bound and the same null for
        /// results below 1.
        /// </summary>
        public static string reader_get_source()
        {
            int n=0;
            byte[] buff=new byte[4096];
            string s="null";

            n=tsil_msglog_reader_source(buff);
            if(n<1) return null;
            s=System.Text.Encoding.UTF8.GetString(buff, 0, n);
            return s;
        }
        /// <summary>
        /// Same pattern as reader_get_node; a count above 4096 throws in GetString rather than
        /// truncating the text.
        /// </summary>
        public static string reader_get_text()
        {
            int n=0;
            byte[] buff=new byte[4096];
            string s="null";

            n=tsil_msglog_reader_text(buff);
            if(n<1) return null;
            s=System.Text.Encoding.UTF8.GetString(buff, 0, n);
            return s;
        }
        /// <summary>
        /// Severity and code come back as raw ints, and nothing here maps them to the
        /// writer_severity values.
        /// </summary>
        public static int reader_get_severity()
        {
            return tsil_msglog_reader_severity();
        }
        public static int reader_get_code()
        {
            return tsil_msglog_reader_code();
        }
    }
}
