/*
 * Gives managed code static access to the native TSIL_LRFM_API.dll device library. Each public
 * method forwards its arguments straight to one native export and returns that export's result
 * unchanged, and no state is kept on the managed side. Callers create or open the device with a
 * mode, read or write arrays of Int32, Single or Double at an offset with an item count, bump a
 * value at an offset, ask the size and close it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace GarmeLio {
	public class LRFM_API {
		#region STATIC_PROPERTIES
		/// <summary>
		/// Success and Error name the values 0 and -1, but the wrappers below never compare against
		/// them, so any other code the native side returns reaches callers as is.
		/// </summary>
		public const Int32 Success = 0;

		public const Int32 Error = -1;
		#endregion

		#region NATIVE_DLL_FUNCTIONS
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_api_create_device(Int32 _theSHMEMmegabytes, Int32 _theDEVICEmode);
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_api_open_device(Int32 _theDEVICEmode);
		[DllImport("TSIL_LRFM_API.dll")]
		static extern void tsil_lrfm_api_close_device();
		[DllImport("TSIL_LRFM_API.dll")]
		static extern bool tsil_lrfm_api_is_open();
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_api_bytes_available();

		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_net_bump_int32( Int32 _theRFMoffset );
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_net_write_int32_array( Int32 _theRFMoffset , Int32 _numARRAYitems , [MarshalAs(UnmanagedType.LPArray)] Int32[] lpINT32array );
		/// <summary>
		/// Int32, Single and Double arrays are blittable, so the runtime pins them during the call,
		/// and whatever the native read fills in shows up directly in the caller's array.
		/// </summary>
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_net_read_int32_array( Int32 _theRFMoffset , Int32 _numARRAYitems , [MarshalAs(UnmanagedType.LPArray)] Int32[] lpINT32array );
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_net_write_real4_array( Int32 _theRFMoffset , Int32 _numARRAYitems , [MarshalAs(UnmanagedType.LPArray)] Single[] lpREAL4array );
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_net_read_real4_array( Int32 _theRFMoffset , Int32 _numARRAYitems , [MarshalAs(UnmanagedType.LPArray)] Single[] lpREAL4array );
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_net_write_real8_array( Int32 _theRFMoffset , Int32 _numARRAYitems , [MarshalAs(UnmanagedType.LPArray)] Double[] lpREAL8array );
		[DllImport("TSIL_LRFM_API.dll")]
		static extern Int32 tsil_lrfm_net_read_real8_array( Int32 _theRFMoffset , Int32 _numARRAYitems , [MarshalAs(UnmanagedType.LPArray)] Double[] lpREAL8array );
		#endregion

		#region UTILITIES
		/// <summary>
		/// Unlike the copies in the other two files, this adds no terminating zero byte: "abc"
		/// gives exactly 3 bytes and "é" gives 2.
		/// </summary>
		public static byte[] StrToByteArray(string str) {
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			return encoding.GetBytes(str);
		}
		#endregion

		#region STATIC_FUNCTIONS
		public static Int32 create_device( Int32 _theSHMEMmegabytes , Int32 _theDEVICEmode ) { return tsil_lrfm_api_create_device(_theSHMEMmegabytes,_theDEVICEmode); }

		public static Int32 open_device( Int32 _theDEVICEmode ) { return tsil_lrfm_api_open_device(_theDEVICEmode); }

		/// <summary>
		/// The native close returns nothing, so a failed close cannot be seen from here.
		/// </summary>
		public static void close_device() {	tsil_lrfm_api_close_device(); }

		public static Int32 size() { return tsil_lrfm_api_bytes_available(); }

		public static Int32 bump( Int32 _theRFMoffset ) { return tsil_lrfm_net_bump_int32(_theRFMoffset); }

		/// <summary>
		/// The item count goes to the native side as given and nothing here checks it against the
		/// array's length, so keeping the count within the array is left to the caller; the same
		/// holds for every array wrapper below.
		/// </summary>
		public static Int32 write_int32_array(Int32 _theRFMoffset, Int32 _numARRAYitems, Int32[] _lpINT32array ) { return tsil_lrfm_net_write_int32_array(_theRFMoffset, _numARRAYitems, _lpINT32array); }

		public static Int32 read_int32_array(Int32 _theRFMoffset, Int32 _numARRAYitems, Int32[] _lpINT32array ) { return tsil_lrfm_net_read_int32_array(_theRFMoffset, _numARRAYitems, _lpINT32array); }

		public static Int32 write_real4_array(Int32 _theRFMoffset, Int32 _numARRAYitems, Single[] _lpREAL4array ) { return tsil_lrfm_net_write_real4_array(_theRFMoffset, _numARRAYitems, _lpREAL4array); }

		public static Int32 read_real4_array(Int32 _theRFMoffset, Int32 _numARRAYitems, Single[] _lpREAL4array ) { return tsil_lrfm_net_read_real4_array(_theRFMoffset, _numARRAYitems, _lpREAL4array); }

		public static Int32 write_real8_array(Int32 _theRFMoffset, Int32 _numARRAYitems, Double[] _lpREAL8array ) { return tsil_lrfm_net_write_real8_array(_theRFMoffset, _numARRAYitems, _lpREAL8array); }

		public static Int32 read_real8_array(Int32 _theRFMoffset, Int32 _numARRAYitems, Double[] _lpREAL8array ) { return tsil_lrfm_net_read_real8_array(_theRFMoffset, _numARRAYitems, _lpREAL8array); }
		#endregion
	}
}
