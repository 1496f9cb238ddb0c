using System;
using System.Text;
using System.Runtime.InteropServices;


namespace GarmeLio {

	/// <summary>
	/// Static wrappers over TSEND_IMPORT_API.dll. Strings go in as UTF-8 bytes with a terminating
	/// zero, and text results are decoded as UTF-8.
	/// </summary>
	public class TSEND_IMPORT {

		#region STATIC_PROPERTIES

		/// <summary>
		/// Native calls return Success or one of these negative codes, so callers compare the raw
		/// return against them.
		/// </summary>
		public const Int32 Success                  	=    0;       //  TSIL success response.
		public const Int32 Error                    	=   -1;       //  TSIL error response.

		public const Int32 ERR_NULL_POINTER					= -50 ;	//	pointer is NULL - TSIL_ERROR
		public const Int32 ERR_INVALID_STRING_LENGTH	= -51 ;	//	string length is invalid - TSIL_ERROR
		public const Int32 ERR_NOT_HEX_NUMBER				= -52 ;	//	ASCII value is not a hex number - TSIL_ERROR
		public const Int32 ERR_SERVER_NOT_AVAILABLE	= -53 ;	//	server not available - TSIL_ERROR
		public const Int32 ERR_DATA_NOT_AVAILABLE		= -54 ;	//	data not available - TSIL_ERROR
		public const Int32 ERR_DATA_NOT_VALID				= -55 ;	//	data not valid - TSIL_ERROR
		public const Int32 ERR_OUT_OF_RANGE					= -56 ;	//	variable is out of range - TSIL_ERROR
		public const Int32 ERR_TIMEOUT_HAS_EXPIRED	= -57 ;	//	timeout has expired - TSIL_ERROR
		public const Int32 ERR_INVALID_FILE_PATH		= -58 ;	//	file path is invalid - TSIL_ERROR
		public const Int32 ERR_INVALID_NAME					= -59 ;	//	string name is invalid - TSIL_ERROR
		public const Int32 ERR_NOT_READY						= -60 ;	//	service is not ready - TSIL_ERROR
		public const Int32 ERR_NOT_OPEN							= -61 ;	//	file/service is not open - TSIL_ERROR
		public const Int32 ERR_NOT_INITIALIZED			= -62 ;	//	service not yet initialized - TSIL_ERROR
		public const Int32 ERR_ALREADY_OPEN					= -63 ;	//	file/service is already open - TSIL_ERROR
		public const Int32 ERR_READ_OPERATION_FAILED= -64 ;	//	remote read operation failed - TSIL_ERROR
		public const Int32 ERR_WRITE_OPERATION_FAILED=-65 ;	//	remote write operation failed - TSIL_ERROR

		/// <summary>
		/// index_at reads this flag on every call, so a change affects all later lookups.
		/// </summary>
		public static bool flgIGNOREcase = false;
		#endregion

		#region NATIVE_FUNCTIONS

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static void tsend_import_set_log_debug(bool _b);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static void tsend_import_set_deep_debug(bool _b);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static void tsend_import_set_console_debug(bool _b);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static int tsend_import_get_process_pid();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static void tsend_import_define_event_log([MarshalAs(UnmanagedType.LPArray)] byte[] lpLOGTag);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_log_it([MarshalAs(UnmanagedType.LPArray)] byte[] log_message);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_log_error([MarshalAs(UnmanagedType.LPArray)] byte[] log_message);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_log_warning([MarshalAs(UnmanagedType.LPArray)] byte[] log_message);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static void tsend_import_sleep(Int32 _theMILLIseconds);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static System.Single tsend_import_quiet_nan();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_start_local_task([MarshalAs(UnmanagedType.LPArray)] byte[] lpTASKprocess , [MarshalAs(UnmanagedType.LPArray)] byte[] lpTASKpath , [MarshalAs(UnmanagedType.LPArray)] byte[] lpTASKargs , bool _flgMINIMIZEconsole );

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_kill_local_task(Int32 _theTASKpid);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_copy_file([MarshalAs(UnmanagedType.LPArray)] byte[] lpSOURCEfile, [MarshalAs(UnmanagedType.LPArray)] byte[] lpTARGETfile, bool _ifEXISTSfail);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_remove_char([MarshalAs(UnmanagedType.LPArray)] byte[] lpSOURCEstring, [MarshalAs(UnmanagedType.LPArray)] byte[] lpDESTstring, char _ch);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_atoi([MarshalAs(UnmanagedType.LPArray)] byte[] lpASCIInumber);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_stricmp([MarshalAs(UnmanagedType.LPArray)] byte[] lpSTRINGone, [MarshalAs(UnmanagedType.LPArray)] byte[] lpSTRINGtwo);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_strcmp([MarshalAs(UnmanagedType.LPArray)] byte[] lpSTRINGone, [MarshalAs(UnmanagedType.LPArray)] byte[] lpSTRINGtwo);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_split_name([MarshalAs(UnmanagedType.LPArray)] byte[] lpSOURCEstring, [MarshalAs(UnmanagedType.LPArray)] byte[] lpNAMEstring, char _delim);
		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_split_value([MarshalAs(UnmanagedType.LPArray)] byte[] lpSOURCEstring, [MarshalAs(UnmanagedType.LPArray)] byte[] lpVALUEstring, char _delim);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_ascii_to_int32([MarshalAs(UnmanagedType.LPArray)] byte[] lpASCIInumber);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static System.Single tsend_import_ascii_to_real4([MarshalAs(UnmanagedType.LPArray)] byte[] lpASCIInumber);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static System.Double tsend_import_ascii_to_real8([MarshalAs(UnmanagedType.LPArray)] byte[] lpASCIInumber);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_active_code();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_create();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_open();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_close();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_parse_setup();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_version();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_set_version(Int32 _theVERSIONid);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_sequence_number();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_set_sequence_number(Int32 _theSEQno);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_status();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_set_status(Int32 _theSTATUSvalue);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_add_tag([MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARbuffer);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_tag_list_length();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_get_tag(Int32 _theLISTindex, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARbuffer);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_get_value(Int32 _theLISTindex, [MarshalAs(UnmanagedType.LPArray)] System.Single[] _lpREAL4value);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_bump_version();

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_index_at([MarshalAs(UnmanagedType.LPArray)] byte[] _lpTAGname, bool _flgIGNOREcase);

		[DllImport("TSEND_IMPORT_API.dll")]
		extern static Int32 tsend_import_service_set_value(Int32 _theLISTindex, System.Single _theREAL4value);
		#endregion

		#region UTILITIES
		/// <summary>
		/// A null string throws ArgumentNullException here, before any native call.
		/// </summary>
		public static byte[] StrToByteArray(string str) {
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
			encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
			return myBYTES;
		}
		#endregion

		#region STATIC_FUNCTIONS

		public static void set_ignore_case( bool _b ) { flgIGNOREcase = _b; }

		public static void log_debug(bool _b)    { tsend_import_set_log_debug(_b);}

		public static void deep_debug(bool _b)     { tsend_import_set_deep_debug(_b);}

		public static void console_debug(bool _b   ) { tsend_import_set_console_debug(_b);}

		public static int get_process_pid(){return tsend_import_get_process_pid();}

		public static void define_event_logger( string _lpLOGtag ) {
			byte[] myARRAY;

			//  convert the format string into a byte array for API call.
			myARRAY = StrToByteArray(_lpLOGtag);

			//  call the API function...
			tsend_import_define_event_log(myARRAY);
		}

		public static void log_it( string _text ) {
			byte[] myARRAY;

			//  convert the format string into a byte array for API call.
			myARRAY = StrToByteArray(_text);

			//  call the API function...
			tsend_import_log_it(myARRAY);
		}

		public static void log_error( string _text ) {
			byte[] myARRAY;

			//  convert the format string into a byte array for API call.
			myARRAY = StrToByteArray(_text);

			//  call the API function...
			tsend_import_log_error(myARRAY);
		}

		public static void log_warning( string _text ) {
			byte[] myARRAY;

			//  convert the format string into a byte array for API call.
			myARRAY = StrToByteArray(_text);

			//  call the API function...
			tsend_import_log_warning(myARRAY);
		}

		public static void sleep(Int32 _theMILLIseconds){tsend_import_sleep(_theMILLIseconds);}

		public static System.Single quiet_nan(){return tsend_import_quiet_nan();}

		/// <summary>
		/// All three strings are converted first, so a null in any of them throws before a task is
		/// started.
		/// </summary>
		public static Int32 start_local_task(string _lpTASKprocess, string _lpTASKpath, string _lpTASKargs, bool _flgMINIMIZEconsole) {
			byte[] myARRAYproc;
			byte[] myARRAYpath;
			byte[] myARRAYargs;

			//  convert the process name, path and args into a byte array for API call.
			myARRAYproc = StrToByteArray(_lpTASKprocess);
			myARRAYpath = StrToByteArray(_lpTASKpath);
			myARRAYargs = StrToByteArray(_lpTASKargs);

			//  call the API function...
			return tsend_import_start_local_task(myARRAYproc,myARRAYpath,myARRAYargs,_flgMINIMIZEconsole);
		}

		public static Int32 kill_local_task(Int32 _theTASKpid) { return tsend_import_kill_local_task(_theTASKpid); }

		public static bool copy_file( string _lpSOURCEfile , string _lpTARGETfile , bool _ifEXISTSfail ) {
			byte[] myARRAYsrc;
			byte[] myARRAYdst;
			Int32 myCODE = 0;
			bool myRETval = false;

			myARRAYsrc = StrToByteArray(_lpSOURCEfile);
			myARRAYdst = StrToByteArray(_lpTARGETfile);

			//  copy the file
			myCODE = tsend_import_copy_file(myARRAYsrc,myARRAYdst,_ifEXISTSfail);
			myRETval = (myCODE == Success);

			return myRETval;
		}

		/// <summary>
		/// The native side writes into a 256-byte buffer and returns a length. Any length below 1
		/// gives null, so an empty result and an error code look the same to callers. The bytes are
		/// decoded as UTF-8, as they go in, so "é" comes back as one character.
		/// </summary>
		public static string remove_char( string _lpSOURCEstring , char _delim ) {
			byte[] myARRAYsrc;
			byte[] myARRAYdst=new byte[256];
			string myRETval="null";
			int myLEN=0;

			myARRAYsrc = StrToByteArray(_lpSOURCEstring);
			//  remove character
			myLEN = tsend_import_remove_char(myARRAYsrc,myARRAYdst,_delim);
			if(myLEN < 1) return null;
			// The length comes from the native return, and GetString throws
			// ArgumentOutOfRangeException if it exceeds 256.
			myRETval = System.Text.Encoding.UTF8.GetString(myARRAYdst,0,myLEN);
			return myRETval;
		}

		/// <summary>
		/// The result is whatever the native call returns; the -1 start value is always
		/// overwritten.
		/// </summary>
		public static Int32 atoi( string _lpASCIInumber ) {
			byte[] myARRAY;
			int myRETval=-1;

			myARRAY = StrToByteArray(_lpASCIInumber);
			myRETval = tsend_import_atoi(myARRAY);
			return myRETval;
		}

		public static Int32 stricmp( string _lpSTRINGone , string _lpSTRINGtwo ) {
			byte[] myARRAYone;
			byte[] myARRAYtwo;
			int myRETval=-1;

			myARRAYone = StrToByteArray(_lpSTRINGone);
			myARRAYtwo = StrToByteArray(_lpSTRINGtwo);

			myRETval = tsend_import_stricmp(myARRAYone,myARRAYtwo);

			return myRETval;
		}

		public static Int32 strcmp( string _lpSTRINGone , string _lpSTRINGtwo ) {
			byte[] myARRAYone;
			byte[] myARRAYtwo;
			int myRETval=-1;

			myARRAYone = StrToByteArray(_lpSTRINGone);
			myARRAYtwo = StrToByteArray(_lpSTRINGtwo);

			myRETval = tsend_import_strcmp(myARRAYone,myARRAYtwo);

			return myRETval;
		}

		/// <summary>
		/// Same contract as remove_char: a 256-byte buffer, null for a length below 1, and UTF-8
		/// decoding of the name part.
		/// </summary>
		public static string split_name( string _lpSOURCEstring , char _delim ) {
			byte[] myARRAYsrc;
			byte[] myARRAYdst=new byte[256];
			string myRETval="null";
			int myLEN=0;

			myARRAYsrc = StrToByteArray(_lpSOURCEstring);
			//  split off the name
			myLEN = tsend_import_split_name(myARRAYsrc,myARRAYdst,_delim);
			if(myLEN < 1) return null;
			myRETval = System.Text.Encoding.UTF8.GetString(myARRAYdst,0,myLEN);
			return myRETval;
		}

		/// <summary>
		/// Same contract as split_name, but it returns the part after the delimiter handling of the
		/// native side.
		/// </summary>
		public static string split_value( string _lpSOURCEstring , char _delim ) {
			byte[] myARRAYsrc;
			byte[] myARRAYdst=new byte[256];
			string myRETval="null";
			int myLEN=0;

			myARRAYsrc = StrToByteArray(_lpSOURCEstring);
			//  split off the value
			myLEN = tsend_import_split_value(myARRAYsrc,myARRAYdst,_delim);
			if(myLEN < 1) return null;
			myRETval = System.Text.Encoding.UTF8.GetString(myARRAYdst,0,myLEN);
			return myRETval;
		}

		public static Int32 ascii_to_int32(string _lpASCIInumber) {
			byte[] myARRAY;
			int myRETval=-1;

			myARRAY = StrToByteArray(_lpASCIInumber);

			myRETval = tsend_import_ascii_to_int32(myARRAY);
			return myRETval;
		}

		public static System.Single ascii_to_real4(string _lpASCIInumber) {
			byte[] myARRAY;
			float myRETval=-1f;

			myARRAY = StrToByteArray(_lpASCIInumber);

			myRETval = tsend_import_ascii_to_real4(myARRAY);
			return myRETval;
		}

		public static Double ascii_to_real8(string _lpASCIInumber) {
			byte[] myARRAY;
			double myRETval=-1d;

			myARRAY = StrToByteArray(_lpASCIInumber);

			myRETval = tsend_import_ascii_to_real8(myARRAY);
			return myRETval;
		}
		#endregion

		#region SERVICE_FUNCTIONS
		public static Int32 active_code() { return tsend_import_active_code(); }

		public static Int32 create_service() { return tsend_import_service_create(); }

		public static Int32 open_service() { return tsend_import_service_open(); }

		public static Int32 close_service() {return tsend_import_service_close();}

		public static Int32 version() { return tsend_import_service_version(); }

		public static Int32 set_version( Int32 _theVERSIONid ) { return tsend_import_service_set_version(_theVERSIONid); }

		public static Int32 sequence_number() { return tsend_import_service_sequence_number(); }

		public static Int32 set_sequence_number(Int32 _theSEQno) { return tsend_import_service_set_sequence_number(_theSEQno); }

		public static Int32 status() { return tsend_import_service_status(); }

		public static Int32 set_status(Int32 _theSTATUSvale) {return tsend_import_service_set_status(_theSTATUSvale);}

		public static Int32 add_tag( string _lpCHARbuffer ) {
			byte[] myARRAY;

			myARRAY = StrToByteArray(_lpCHARbuffer);

			return tsend_import_service_add_tag(myARRAY);
		}

		public static Int32 tag_list_length() { return tsend_import_service_tag_list_length(); }

		/// <summary>
		/// The index is passed through unchecked. A length below 1 gives null, and the name is
		/// decoded from at most 256 bytes as UTF-8.
		/// </summary>
		public static string get_tag( Int32 _theLISTindex ) {
			byte[] myARRAY=new byte[256];
			string myRETval="null";
			int myLEN=0;

			//  get the name at the specified index.
			myLEN = tsend_import_service_get_tag(_theLISTindex,myARRAY);
			if(myLEN < 1) return null;

			myRETval = System.Text.Encoding.UTF8.GetString(myARRAY,0,myLEN);

			return myRETval;
		}

		/// <summary>
		/// The native status code is ignored. If the native side leaves the first element
		/// unwritten, the caller receives the preset 999.99f, so that value can mean the read did
		/// not happen.
		/// </summary>
		public static System.Single get_tag_value( Int32 _theLISTindex ) {
			System.Single[] myARRAY=new System.Single[10];

			myARRAY[0] = 999.99f;
			tsend_import_service_get_value(_theLISTindex,myARRAY);
			return myARRAY[0];
		}

		public static Int32 bump_version() { return tsend_import_service_bump_version(); }

		/// <summary>
		/// Case sensitivity follows flgIGNOREcase as it stands at the moment of the call.
		/// </summary>
		public static Int32 index_at( string _lpTAGname ) {
			byte[] myARRAY;

			myARRAY = StrToByteArray(_lpTAGname);

			return tsend_import_service_index_at(myARRAY,flgIGNOREcase);
		}

		public static Int32 set_value( Int32 _theLISTindex , System.Single _theREAL4value) { return tsend_import_service_set_value(_theLISTindex,_theREAL4value); }
		#endregion
	}
}
