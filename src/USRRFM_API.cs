/*
 * Wraps the native TSIL_LRFM_API.dll library through P/Invoke as static methods. The managed side
 * holds no state; the only fields are two constants. Every public method except StrToByteArray and
 * log_it passes its arguments unchanged to one native entry point and returns that entry point's
 * int result, if it has one. log_it first turns its string into zero-terminated UTF-8 bytes with
 * StrToByteArray. The read and write methods take a segment handle and an offset, and move single
 * values or arrays of int, float, double or byte across the boundary.
 */
using System.Text;
using System.Runtime.InteropServices;


namespace GarmeLio
{
    public class USRRFM_API
    {
        /// <summary>
        /// Named result codes. The wrappers below return the native int as it is and never map it
        /// onto these constants.
        /// </summary>
        public const int Success = 0;
        public const int Error = -1;

        /// <summary>
        /// No EntryPoint is set, so each import binds to the DLL export with the same name as the
        /// C# method. A missing export shows up as EntryPointNotFoundException on the first call,
        /// not when the class loads.
        /// </summary>
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private void tsil_lrfm_log_debug(bool _flgLOGdebug);

        [DllImport("TSIL_LRFM_API.dll")]
        static extern private void tsil_lrfm_deep_debug(bool _flgDEEPdebug);

        /// <summary>
        /// The native side gets only a pointer to the bytes, so the terminating zero must be in the
        /// array itself; StrToByteArray supplies it.
        /// </summary>
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_configure([MarshalAs(UnmanagedType.LPArray)] byte[] _lpCONFIGurl);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_create_device();
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_open_device();
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private void lrfm_net_tsil_close_device();
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_bytes_available();
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_debug_offset();
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_get_segment_handle(int _theSEGMENTid);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_debug_segment_id_info(int _theSEGMENTid);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_get_segment_size(int _theSEGMENThndl);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_bump_int32(int _theSEGMENThndl, int _theRFMoffset);
        /// <summary>
        /// LPArray passes only a pointer to the first element, with no length. The separate count
        /// argument is all the native code knows, so it must not exceed the array's length.
        /// Primitive arrays like these are pinned for the duration of the call, so values the
        /// native read functions store land directly in the caller's array.
        /// </summary>
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_write_int32_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] int[] lpINT32array);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_read_int32_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] int[] lpINT32array);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_write_real4_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] float[] lpREAL4array);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_read_real4_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] float[] lpREAL4array);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_write_real8_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] double[] lpREAL8array);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_read_real8_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] double[] lpREAL8array);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_write_byte_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] byte[] lpBYTEarray);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_read_byte_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] byte[] lpBYTEarray);

        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_write_int32(int _theSEGMENThndl, int _theRFMoffset, int _theINT32value);
        /// <summary>
        /// The single-value reads hand the result back through a caller-supplied array instead of
        /// an out parameter. The int return is whatever the native call returns.
        /// </summary>
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_read_int32(int _theSEGMENThndl, int _theRFMoffset, [MarshalAs(UnmanagedType.LPArray)] int[] lpINT32array);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_write_real4(int _theSEGMENThndl, int _theRFMoffset, float _theREAL4value);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_read_real4(int _theSEGMENThndl, int _theRFMoffset, [MarshalAs(UnmanagedType.LPArray)] float[] lpREAL4array);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_write_real8(int _theSEGMENThndl, int _theRFMoffset, double _theREAL8value);
        [DllImport("TSIL_LRFM_API.dll")]
        static extern private int lrfm_net_tsil_read_real8(int _theSEGMENThndl, int _theRFMoffset, [MarshalAs(UnmanagedType.LPArray)] double[] lpREAL8array);


        /// <summary>
        /// Encodes the string as UTF-8. The result holds the encoded bytes and a terminating zero
        /// for the native C string.
        /// </summary>
        static public byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // Example: for "añ", GetByteCount gives 3 because ñ takes two UTF-8 bytes, so the
            // array has 4 elements. GetBytes fills indices 0 to 2, and index 3 keeps the default
            // zero that terminates the C string. An empty string yields a single zero byte, and a
            // null string throws ArgumentNullException here.
            byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
            encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
            return myBYTES;
        }

        /// <summary>
        /// With no MarshalAs attribute, the bool crosses the boundary as a 4-byte Win32 BOOL, which
        /// is 0 or 1.
        /// </summary>
        static public void set_log_debug(bool _b)
        {
            tsil_lrfm_log_debug(_b);
        }

        static public void set_deep_debug(bool _b)
        {
            tsil_lrfm_deep_debug(_b);
        }

        /// <summary>
        /// The string goes to the native configure entry point, not a logging call. Its int result
        /// is dropped and the method returns void, so callers cannot see whether configuration
        /// succeeded.
        /// </summary>
        static public void log_it(string _lpCONFIGurl)
        {
            byte[] byteArray = StrToByteArray(_lpCONFIGurl);
            lrfm_net_tsil_configure(byteArray);
        }

        static public int create_device()
        {
            return lrfm_net_tsil_create_device();
        }

        static public int open_device()
        {
            return lrfm_net_tsil_open_device();
        }

        static public void close_device()
        {
            lrfm_net_tsil_close_device();
        }

        /// <summary>
        /// Forwards to the bytes-available entry point; the wrapper's name differs from the import
        /// it calls.
        /// </summary>
        static public int size()
        {
            return lrfm_net_tsil_bytes_available();
        }

        static public int debug_offset()
        {
            return lrfm_net_tsil_debug_offset();
        }

        static public int get_segment_handle(int _theSEGMENTid)
        {
            return lrfm_net_tsil_get_segment_handle(_theSEGMENTid);
        }

        static public int debug_segment_id_info(int _theSEGMENTid)
        {
            return lrfm_net_tsil_debug_segment_id_info( _theSEGMENTid);
        }

        static public int get_segment_size(int _theSEGMENThndl)
        {
            return lrfm_net_tsil_get_segment_size(_theSEGMENThndl);
        }

        /// <summary>
        /// Passes the handle and offset straight to the native int32 bump call and returns its
        /// result.
        /// </summary>
        static public int bump(int _theSEGMENThndl, int _theRFMoffset)
        {
            return lrfm_net_tsil_bump_int32(_theSEGMENThndl, _theRFMoffset);
        }

        /// <summary>
        /// The count and the array travel as separate arguments, and nothing here compares the
        /// count with the array's Length.
        /// </summary>
        static public int write_int32_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, int[] _lpINT32array)
        {
            return lrfm_net_tsil_write_int32_array(_theSEGMENThndl, _theRFMoffset,
                _numARRAYitems, _lpINT32array);
        }

        static public int read_int32_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, int[] _lpINT32array)
        {
            return lrfm_net_tsil_read_int32_array(_theSEGMENThndl, _theRFMoffset,
                _numARRAYitems, _lpINT32array);
        }

        static public int write_real4_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, float[] _lpREAL4array)
        {
            return lrfm_net_tsil_write_real4_array(_theSEGMENThndl, _theRFMoffset, 
                _numARRAYitems, _lpREAL4array);
        }

        static public int read_real4_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, float[] _lpREAL4array)
        {
            return lrfm_net_tsil_read_real4_array(_theSEGMENThndl, _theRFMoffset,
                _numARRAYitems, _lpREAL4array);
        }

        static public int write_real8_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, double[] _lpREAL8array)
        {
            return lrfm_net_tsil_write_real8_array(_theSEGMENThndl, _theRFMoffset,
                _numARRAYitems, _lpREAL8array);
        }

        static public int read_real8_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, double[] _lpREAL8array)
        {
            return lrfm_net_tsil_read_real8_array(_theSEGMENThndl, _theRFMoffset,
                _numARRAYitems, _lpREAL8array);
        }

        static public int write_byte_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, byte[] _lpBYTEarray)
        {
            return lrfm_net_tsil_write_byte_array(_theSEGMENThndl, _theRFMoffset,
                _numARRAYitems, _lpBYTEarray);
        }

        /// <summary>
        /// The native call fills the caller's byte array in place, so that array must already be
        /// allocated with room for the count.
        /// </summary>
        static public int read_byte_array(int _theSEGMENThndl, int _theRFMoffset,
            int _numARRAYitems, byte[] _lpBYTEarray)
        {
            return lrfm_net_tsil_read_byte_array(_theSEGMENThndl, _theRFMoffset,
                _numARRAYitems, _lpBYTEarray);
        }

        static public int write_int32(int _theSEGMENThndl, int _theRFMoffset, int _theINT32value)
        {
            return lrfm_net_tsil_write_int32(_theSEGMENThndl, _theRFMoffset, _theINT32value);
        }

        /// <summary>
        /// The value read comes back in the array the caller passes, so that array must exist and
        /// hold at least one element.
        /// </summary>
        static public int read_int32(int _theSEGMENThndl, int _theRFMoffset, int[] _lpINT32array)
        {
            return lrfm_net_tsil_read_int32(_theSEGMENThndl, _theRFMoffset, _lpINT32array);
        }

        /// <summary>
        /// Despite the name, this overload takes one float and calls the single-value native write.
        /// Overload resolution picks it over the four-parameter array version by argument count and
        /// the float type.
        /// </summary>
        static public int write_real4_array(int _theSEGMENThndl, int _theRFMoffset, float _theREAL4value)
        {
            return lrfm_net_tsil_write_real4(_theSEGMENThndl, _theRFMoffset, _theREAL4value);
        }

        /// <summary>
        /// This three-parameter overload reads one float through the single-value import. It
        /// differs from the array read only by arity, so dropping the count argument changes which
        /// native function runs.
        /// </summary>
        static public int read_real4_array(int _theSEGMENThndl, int _theRFMoffset, float[] _lpREAL4array)
        {
            return lrfm_net_tsil_read_real4(_theSEGMENThndl, _theRFMoffset, _lpREAL4array);
        }

        /// <summary>
        /// Like the float pair above, this overload and the next one call the single-value real8
        /// imports even though they carry the array names.
        /// </summary>
        static public int write_real8_array(int _theSEGMENThndl, int _theRFMoffset, double _theREAL8value)
        {
            return lrfm_net_tsil_write_real8(_theSEGMENThndl, _theRFMoffset, _theREAL8value);
        }

        static public int read_real8_array(int _theSEGMENThndl, int _theRFMoffset, double[] _lpREAL8array)
        {
            return lrfm_net_tsil_read_real8(_theSEGMENThndl, _theRFMoffset, _lpREAL8array);
        }


    }
}
