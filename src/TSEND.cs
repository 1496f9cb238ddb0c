/*
 * Exposes the native TSIL_TSEND_API.dll to managed code through static P/Invoke wrappers, split
 * into server and client sets. Outgoing strings pass through StrToByteArray and reach native code
 * as zero-terminated UTF-8 byte arrays; tag names come back through a 256-byte buffer, and the
 * length the native call reports decides between null and a decoded string. Most server calls take
 * an integer handle, but the tag-list calls, update_real_time_values, set_das_status,
 * set_last_point and scale_real_to_int take none, and no client call takes one, so whatever state
 * those calls use is kept inside the native library. Other results pass through unchanged.
 */
using System.Runtime.InteropServices;


namespace GarmeLio
{
    /// <summary>
    /// Holds no instance state: every member is static, and all connection, tag and value state
    /// sits behind the native calls, so creating a TSEND object adds nothing.
    /// </summary>
    public class TSEND
    {
        /// <summary>
        /// Named result codes, 0 for Success and -1 for Error; the wrappers below do not translate
        /// native results into these, they only pass the native int through.
        /// </summary>
        public const int Success = 0;
        public const int Error = -1;

        #region Imported Dll Functions

        /// <summary>
        /// Every import uses the default DllImport settings, the Winapi calling convention and no
        /// SetLastError, and each byte[] marked LPArray reaches native code as a pointer to its
        /// first element, pinned only while the call runs.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_open")]
        private static extern int tsil_tsend_server_open(int _theTSENDhndl, int _theSERVERport, 
                                                         [MarshalAs(UnmanagedType.LPArray)] byte[] _lpINIFILEurl, 
                                                         [MarshalAs(UnmanagedType.LPArray)] byte[] _lpSETUPurl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_close")]
        private static extern int tsil_tsend_server_close(int _theTSENDhndl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_os")]
        private static extern int tsil_tsend_server_os();

        /// <summary>
        /// Default bool return marshalling reads a 4-byte Win32 BOOL, so any nonzero native result
        /// becomes true; the same holds for every other bool import here.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_is_ready")]
        private static extern bool tsil_tsend_server_is_ready(int _theTSENDhndl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_is_idle")]
        private static extern bool tsil_tsend_server_is_idle(int _theTSENDhndl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_is_running")]
        private static extern bool tsil_tsend_server_is_running(int _theTSENDhndl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_start")]
        private static extern int tsil_tsend_server_start(int _theTSENDhndl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_stop")]
        private static extern int tsil_tsend_server_stop(int _theTSENDhndl);

        /// <summary>
        /// Unlike open, close and the status queries, the tag-list imports take no handle, so the
        /// list they act on is not selected by anything passed from managed code.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_clear_tag_list")]
        private static extern int tsil_tsend_server_clear_tag_list();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_add_tag_name")]
        private static extern int tsil_tsend_server_add_tag_name([MarshalAs(UnmanagedType.LPArray)] byte[] _lpTAGname);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_add_tag_units")]
        private static extern int tsil_tsend_server_add_tag_units([MarshalAs(UnmanagedType.LPArray)] byte[] _lpTAGunits, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpTAGname, bool _flgIGNOREcase);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_tag_list_length")]
        private static extern int tsil_tsend_server_tag_list_length();

        /// <summary>
        /// The array pointer and the item count travel separately and nothing here relates them, so
        /// callers must keep _numARRAYitems no larger than the array's Length.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_update_real_time_values")]
        private static extern int tsil_tsend_server_update_real_time_values([MarshalAs(UnmanagedType.LPArray)] float[] _lpREAL4array, int _numARRAYitems);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_set_das_status")]
        private static extern int tsil_tsend_server_set_das_status(int _theDASstatus);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_set_last_point")]
        private static extern int tsil_tsend_server_set_last_point(int _theLASTpoint);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_client_active")]
        private static extern int tsil_tsend_server_client_active(int _theTSENDhndl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_setup_version")]
        private static extern int tsil_tsend_server_setup_version(int _theTSENDhndl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_num_defined_tags")]
        private static extern int tsil_tsend_server_num_defined_tags(int _theTSENDhndl);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_num_data_requests")]
        private static extern int tsil_tsend_server_num_data_requests(int _theTSENDhndl);

        /// <summary>
        /// The buffer's length is not passed along with the pointer; get_tag_name supplies a
        /// 256-byte array.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_get_tag_name")]
        private static extern int tsil_tsend_server_get_tag_name(int _theTSENDhndl, int _theTAGindex, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpTAGname);

        /// <summary>
        /// The server scale factor comes back as int, while the client import returns float.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_get_scale_factor")]
        private static extern int tsil_tsend_server_get_scale_factor(int _theTSENDhndl, int _theTAGindex);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_get_unscaled_data")]
        private static extern int tsil_tsend_server_get_unscaled_data(int _theTSENDhndl, int _theTAGindex);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_server_scale_real_to_int")]
        private static extern int tsil_tsend_server_scale_real_to_int(float _theREAL4value, int _theSCALEfactor);

        /// <summary>
        /// Host address and port are both passed as zero-terminated strings; the port is not sent
        /// as a number.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_open")]
        private static extern int tsil_tsend_client_open([MarshalAs(UnmanagedType.LPArray)] byte[] _lpHOSTip, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpHOSTport);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_open_alpha")]
        private static extern int tsil_tsend_client_open_alpha([MarshalAs(UnmanagedType.LPArray)] byte[] _lpHOSTip, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpHOSTport);

        /// <summary>
        /// These endian setters return nothing, so no failure can be seen from managed code.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_set_big_endian")]
        private static extern void tsil_tsend_client_set_big_endian();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_set_little_endian")]
        private static extern void tsil_tsend_client_set_little_endian();

        /// <summary>
        /// Client imports take no handle, so which connection they address is decided inside the
        /// native library.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_is_ready")]
        private static extern bool tsil_tsend_client_is_ready();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_is_active")]
        private static extern bool tsil_tsend_client_is_active();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_connect")]
        private static extern int tsil_tsend_client_connect();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_close")]
        private static extern int tsil_tsend_client_close();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_tag_list_length")]
        private static extern int tsil_tsend_client_tag_list_length();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_get_tag_name")]
        private static extern int tsil_tsend_client_get_tag_name(int _theTAGindex, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpTAGname);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_get_scale_factor")]
        private static extern float tsil_tsend_client_get_scale_factor(int _theTAGindex);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_request_real_time_data")]
        private static extern int tsil_tsend_client_request_real_time_data();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_num_data_requests")]
        private static extern int tsil_tsend_client_num_data_requests();

        /// <summary>
        /// A tag's value can be read as a float or as an int through the two imports below, both
        /// taking the same tag index.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_get_real4_value")]
        private static extern float tsil_tsend_client_get_real4_value(int _theTAGindex);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_get_int32_value")]
        private static extern int tsil_tsend_client_get_int32_value(int _theTAGindex);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_request_das_status")]
        private static extern int tsil_tsend_client_request_das_status();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_das_status")]
        private static extern int tsil_tsend_client_das_status();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_last_point")]
        private static extern int tsil_tsend_client_last_point();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_request_termination")]
        private static extern int tsil_tsend_client_request_termination();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_connect_for_data_import")]
        private static extern int tsil_tsend_client_connect_for_data_import();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_request_import_names")]
        private static extern int tsil_tsend_client_request_import_names();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_request_import_scale_factors")]
        private static extern int tsil_tsend_client_request_import_scale_factors();

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_request_import_data")]
        private static extern int tsil_tsend_client_request_import_data();

        /// <summary>
        /// The import channel's scale factor is sent as int, unlike the float scale factor read
        /// back by tsil_tsend_client_get_scale_factor.
        /// </summary>
        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_add_import_channel")]
        private static extern int tsil_tsend_client_add_import_channel([MarshalAs(UnmanagedType.LPArray)] byte[] _lpTAGname, int _theSCALEfactor);

        [DllImport("TSIL_TSEND_API.dll", EntryPoint = "tsil_tsend_client_set_import_value")]
        private static extern int tsil_tsend_client_set_import_value(int _theTAGindex, float _theREAL4value);
        #endregion


        #region Marshalling Helpers
        /// <summary>
        /// Encodes as UTF-8 with no byte-order mark, then a terminating zero byte for the native C
        /// string; a null string throws ArgumentNullException before any native call is made.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            // A default UTF8Encoding replaces invalid characters such as unpaired surrogates
            // instead of throwing.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // Sized as the UTF-8 byte count plus one; a new array is all zero, so the extra last
            // byte is already the terminator. Example: "RPM" counts 3 bytes, giving 4, and "°C"
            // counts 3 bytes (2 for the degree sign), also giving 4.
            byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
            // The count argument is str.Length, the number of UTF-16 chars, not bytes; the bytes
            // written equal GetByteCount, so they fill every slot but the last.
            encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
            return myBYTES;
        }
        #endregion

        #region Server DLL Functions

        /// <summary>
        /// Both strings are converted before the native open runs, so a conversion failure means
        /// the native call never happens; handle and port go across as plain ints.
        /// </summary>
        public static int open_server(int _theTSENDhndl, int _theSERVERport, 
                                      string _lpINIFILEurl, string _lpSETUPurl)
        {
            byte[] _lpINIFILEnameBytes = StrToByteArray(_lpINIFILEurl);
            byte[] _lpSETUPnameBytes = StrToByteArray(_lpSETUPurl);

            return tsil_tsend_server_open(_theTSENDhndl, _theSERVERport, _lpINIFILEnameBytes, _lpSETUPnameBytes);
        }

        public static int close_server(int _theTSENDhndl)
        {
            return tsil_tsend_server_close(_theTSENDhndl);
        }

        public static int server_os()
        {
            return tsil_tsend_server_os();
        }

        /// <summary>
        /// The three state queries below take a handle like open_server does and return the native
        /// BOOL converted to bool.
        /// </summary>
        public static bool server_is_ready(int _theTSENDhndl)
        {
            return tsil_tsend_server_is_ready(_theTSENDhndl);
        }

        public static bool server_is_idle(int _theTSENDhndl)
        {
            return tsil_tsend_server_is_idle(_theTSENDhndl);
        }

        public static bool server_is_running(int _theTSENDhndl)
        {
            return tsil_tsend_server_is_running(_theTSENDhndl);
        }

        /// <summary>
        /// Start and stop return the native int untouched; no exception is raised from here on a
        /// failing code.
        /// </summary>
        public static int start_server(int _theTSENDhndl)
        {
            return tsil_tsend_server_start(_theTSENDhndl);
        }

        public static int stop_server(int _theTSENDhndl)
        {
            return tsil_tsend_server_stop(_theTSENDhndl);
        }

        public static int clear_tag_list()
        {
            return tsil_tsend_server_clear_tag_list();
        }

        /// <summary>
        /// The name is copied into a fresh zero-terminated UTF-8 array on every call, which is left
        /// for collection once the native call returns.
        /// </summary>
        public static int add_tag_name(string _lpTAGname)
        {
            byte[] _lpTAGnamebytes = StrToByteArray(_lpTAGname);

            return tsil_tsend_server_add_tag_name(_lpTAGnamebytes);
        }

        /// <summary>
        /// Units come first and the tag name second, matching the import; _flgIGNOREcase is
        /// marshalled as a 4-byte BOOL by default.
        /// </summary>
        public static int add_tag_units(string _lpTAGunits, string _lpTAGname, bool _flgIGNOREcase)
        {
            byte[] _lpTAGUnitsBytes = StrToByteArray(_lpTAGunits);
            byte[] _lpTAGnameBytes = StrToByteArray(_lpTAGname);

            return tsil_tsend_server_add_tag_units(_lpTAGUnitsBytes, _lpTAGnameBytes, _flgIGNOREcase);
        }

        public static int tag_list_length()
        {
            return tsil_tsend_server_tag_list_length();
        }

        /// <summary>
        /// Neither argument is checked here, so a null array or a negative count reaches the native
        /// call as given.
        /// </summary>
        public static int update_real_time_values(float[] _lpREAL4array, int _numARRAYitems)
        {
            return tsil_tsend_server_update_real_time_values(_lpREAL4array, _numARRAYitems);
        }

        public static int set_das_status(int _theDASstatus)
        {
            return tsil_tsend_server_set_das_status(_theDASstatus);
        }

        public static int set_last_point(int _theLASTpoint)
        {
            return tsil_tsend_server_set_last_point(_theLASTpoint);
        }

        public static int client_active(int _theTSENDhndl)
        {
            return tsil_tsend_server_client_active(_theTSENDhndl);
        }

        public static int setup_version(int _theTSENDhndl)
        {
            return tsil_tsend_server_setup_version(_theTSENDhndl);
        }

        public static int num_defined_tags(int _theTSENDhndl)
        {
            return tsil_tsend_server_num_defined_tags(_theTSENDhndl);
        }

        public static int num_data_requests(int _theTSENDhndl)
        {
            return tsil_tsend_server_num_data_requests(_theTSENDhndl);
        }

        /// <summary>
        /// Allocates a fresh 256-byte buffer per call for the native side to fill; the int the
        /// native call returns is read as the name's length in bytes.
        /// </summary>
        public static string get_tag_name(int _theTSENDhndl, int _theLISTindex)
        {
            int myLength = 0;
            byte[] mynameBytes = new byte[256];
            string myTagName = "null";

            // Example: if the native side writes RPM and returns 3, bytes 0 to 2 decode to "RPM";
            // a returned length above 256 would make GetString throw ArgumentOutOfRangeException.
            myLength = tsil_tsend_server_get_tag_name(_theTSENDhndl, _theLISTindex, mynameBytes);

            // Any result below 1, whether 0 or a negative code, yields null, so callers must check
            // for null rather than an empty string.
            if (myLength < 1)
                return null;
            else
            {
                // Decoded as UTF-8, as outgoing strings in this class are encoded.
                myTagName = System.Text.Encoding.UTF8.GetString(mynameBytes, 0, myLength);
                return myTagName;
            }
        }

        public static int get_scale_factor(int _theTSENDhndl, int _theLISTindex)
        {
            return tsil_tsend_server_get_scale_factor(_theTSENDhndl, _theLISTindex);
        }

        /// <summary>
        /// Returns the native int for the tag at _theLISTindex; the wrapper applies no scale factor
        /// of its own.
        /// </summary>
        public static int get_unscaled_data(int _theTSENDhndl, int _theLISTindex)
        {
            return tsil_tsend_server_get_unscaled_data(_theTSENDhndl, _theLISTindex);
        }

        /// <summary>
        /// Needs no handle: the conversion takes only the float and the int factor, and the wrapper
        /// adds no rounding of its own.
        /// </summary>
        public static int scale_real_to_int(float _theREAL4value, int _theSCALEfactor)
        {
            return tsil_tsend_server_scale_real_to_int(_theREAL4value, _theSCALEfactor);
        }

        #endregion

        #region Client Dll Functions

        /// <summary>
        /// Both strings are converted before the native open, so a conversion failure in either
        /// stops the call before it reaches native code.
        /// </summary>
        public static int open_client(string _lpHOSTip, string _lpHOSTport)
        {
            byte[] _lpHOSTipBytes = StrToByteArray(_lpHOSTip);
            byte[] _lpHOSTportBytes = StrToByteArray(_lpHOSTport);

            return tsil_tsend_client_open(_lpHOSTipBytes, _lpHOSTportBytes);
        }

        /// <summary>
        /// Marshals exactly as open_client does; only the native entry point differs.
        /// </summary>
        public static int open_client_alpha(string _lpHOSTip, string _lpHOSTport)
        {
            byte[] _lpHOSTipBytes = StrToByteArray(_lpHOSTip);
            byte[] _lpHOSTportBytes = StrToByteArray(_lpHOSTport);

            return tsil_tsend_client_open_alpha(_lpHOSTipBytes, _lpHOSTportBytes);
        }

        public static void client_set_big_endian()
        {
            tsil_tsend_client_set_big_endian();
        }

        public static void client_set_little_endian()
        {
            tsil_tsend_client_set_little_endian();
        }

        /// <summary>
        /// Ready and active are separate native queries; both reach managed code through the
        /// default 4-byte BOOL marshalling.
        /// </summary>
        public static bool client_is_ready()
        {
            return tsil_tsend_client_is_ready();
        }

        public static bool client_is_active()
        {
            return (tsil_tsend_client_is_active());
        }

        public static int client_connect()
        {
            return tsil_tsend_client_connect();
        }

        public static int client_close()
        {
            return tsil_tsend_client_close();
        }

        public static int client_tag_list_length()
        {
            return tsil_tsend_client_tag_list_length();
        }

        /// <summary>
        /// Same buffer rule as get_tag_name: 256 bytes, null for a length below 1, decoded as
        /// UTF-8.
        /// </summary>
        public static string client_get_tag_name(int _theLISTindex)
        {
            int myLength = 0;
            byte[] mynameBytes = new byte[256];
            string myTagName = "null";

            // As in get_tag_name, a returned length above 256 would make GetString throw, since it
            // would read past the buffer's end.
            myLength = tsil_tsend_client_get_tag_name(_theLISTindex, mynameBytes);

            if (myLength < 1)
                return null;
            else
            {
                myTagName = System.Text.Encoding.UTF8.GetString(mynameBytes, 0, myLength);
                return myTagName;
            }
        }

        /// <summary>
        /// The client's scale factor is a float, unlike the int returned by get_scale_factor on the
        /// server side.
        /// </summary>
        public static float client_get_scale_factor(int _theLISTindex)
        {
            return tsil_tsend_client_get_scale_factor(_theLISTindex);
        }

        public static int client_request_real_time_data()
        {
            return tsil_tsend_client_request_real_time_data();
        }

        public static int client_num_data_requests()
        {
            return tsil_tsend_client_num_data_requests();
        }

        /// <summary>
        /// Reads one tag's value as float; client_get_int32_value below reads the same index as
        /// int.
        /// </summary>
        public static float client_get_real4_value(int _theLISTindex)
        {
            return tsil_tsend_client_get_real4_value(_theLISTindex);
        }

        public static int client_get_int32_value(int _theLISTindex)
        {
            return tsil_tsend_client_get_int32_value(_theLISTindex);
        }

        public static int client_request_das_status()
        {
            return tsil_tsend_client_request_das_status();
        }

        public static int client_das_status()
        {
            return tsil_tsend_client_das_status();
        }

        public static int client_last_point()
        {
            return tsil_tsend_client_last_point();
        }

        public static int client_request_termination()
        {
            return tsil_tsend_client_request_termination();
        }

        /// <summary>
        /// Data import has its own connect call, separate from client_connect; names, scale factors
        /// and data each have a separate request below.
        /// </summary>
        public static int client_connect_for_data_import()
        {
            return tsil_tsend_client_connect_for_data_import();
        }

        public static int client_request_import_names()
        {
            return tsil_tsend_client_request_import_names();
        }

        public static int client_request_import_scale_factors()
        {
            return tsil_tsend_client_request_import_scale_factors();
        }

        public static int client_request_import_data()
        {
            return tsil_tsend_client_request_import_data();
        }

        /// <summary>
        /// The name is converted first, so a null name throws before the native channel call; the
        /// scale factor is passed as int.
        /// </summary>
        public static int client_add_import_channel(string _lpTAGname, int _theSCALEfactor)
        {
            byte[] _lpTAGnamebytes = StrToByteArray(_lpTAGname);
            return tsil_tsend_client_add_import_channel(_lpTAGnamebytes, _theSCALEfactor);
        }

        /// <summary>
        /// The tag index and float value go across unchanged; the wrapper checks neither the index
        /// nor the value.
        /// </summary>
        public static int client_set_import_value(int _theTAGindex, float _theREAL4value)
        {
            return tsil_tsend_client_set_import_value(_theTAGindex, _theREAL4value);
        }
        #endregion
    }
}
