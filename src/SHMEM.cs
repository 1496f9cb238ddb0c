/**
  * @file   SHMEM.cs
  * @class  SHMEM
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
  * and server services.
  *
  * The typical sequence of calls by the creating (server) process:
  * @verbatim
      public static int _create_shmem_test1()
      {
        int n=0;
        int siz=0;

        int n_int32=0;
        int []  rdINT32 = new int[16];

        int n_real4=0;
        float[] rdREAL4 = new float[16];

        SHMEM.set_shmem_name("hello_world");
        siz = 1024;
        n = SHMEM.create(siz);

        n_int32 = SHMEM.write_int32_array(76,8,rdINT32);

        n_real4 = SHMEM.write_real4_array(108,8,rdREAL4);

        int len = 64;
        string mystring;
        n = SHMEM.write_string(144,len,"all good men");
        mystring = SHMEM.read_string(144,len);


        string pad="\0";
        n = SHMEM.write_fixed_length_string(208, 32, "now is the time", pad);
        mystring = SHMEM.read_fixed_string(208,32,null);

        return(0);
      }
  * @endverbatim
  *
  * Warning: shmem_name must be set before any other I/O methods are called.
  *
  * To create a shared memory region:
  * @verbatim
      int n, siz;
      SHMEM.set_shmem_name("hello_world");
      siz = 1024;
      n = SHMEM.create(siz);
  * @endverbatim
  *
  * To stream an INT4 array, four byte integers, to offset position of 76 (in bytes):
  * @verbatim
      int n_int32;
      int[] rdINT32= new int[16];
      n_int32 = SHMEM.write_int32_array(76,8,rdINT32);
  * @endverbatim
  * To stream a REAL4 array at offst 108 (in bytes):
  * @verbatim
      int n_real4;
      float[] rdREAL4= new float[16];
      n_real4 = SHMEM.write_real4_array(108,8,rdREAL4);
  * @endverbatim
  * To write a character string, max size of 64 (in bytes) (i.e. "all good men") to offset 144:
  * @verbatim
      int n, siz;
      int max_siz=64;
      n = SHMEM.write_string(144, max_siz, "all good men");
  * @endverbatim
  * To read a character string from offset 144:
  * @verbatim
      int n;
      int siz;
      int max_siz=64;
      string mystring;
      mystring = SHMEM.read_string(144, max_siz);
  * @endverbatim
  * A fixed length string is padded out with zeros (the null charcter) to a fixed length
  * Here the character string "now is the time" is padded out to a fixed length of 32 (in bytes):
  * @verbatim
      int n, siz;
      int max_siz=32;
      string pad="\0";
      n = SHMEM.write_fixed_length_string( 208, 32, "now is the time", pad);
  * @endverbatim
  * To read a fixed length string from offset 208, with a max fixed string siz of 32 (in bytes):
  * @verbatim
      int n;
      int max_siz=32;
      int siz=32;
      string mystring;
      mystring = SHMEM.read_fixed_string(208,32,null);
  * @endverbatim
  *
  */

using System;
using System.Runtime.InteropServices;

namespace GarmeLio {
    /// <summary>
    /// Every member is static, so the one region name set through set_shmem_name applies to all
    /// calls made in the process.
    /// </summary>
    public class SHMEM {
        public const int Success = 0;
        public const int Error = -1;

        // External DLL import methods:

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_get_last_error();

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_set_shmem_name([MarshalAs(UnmanagedType.LPArray)] byte[] _lpSHMEMname);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_create_shmem(int _theSIZEbytes);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_open_shmem(int _theSIZEbytes);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_close_shmem();

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_bytes_available();
        
        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_write_int32_array(int _theSHMEMoffset, int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] int[] _lpINT32array);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_read_int32_array(int _theSHMEMoffset, int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] int[] _lpINT32array);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_write_real4_array(int _theSHMEMoffset, int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] float[] _lpREAL4array);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_read_real4_array(int _theSHMEMoffset, int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] float[] _lpREAL4array);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_write_string_type(int _theSHMEMoffset, int _maxSTRINGlen, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_read_string_type(int _theSHMEMoffset, int _numARRAYitems, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_write_fixed_string_type(int _theSHMEMoffset, int _maxSTRINGlen, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpPADchar);

        [DllImport("TSIL_SHMEM_API.dll")]
        static extern int tsil_shmem_api_read_fixed_string_type(int _theSHMEMoffset, int _maxSTRINGlen, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpCHARarray, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpPADchar);

        // Utility method:
        public static byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding=new System.Text.UTF8Encoding();
            byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
            encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
            return myBYTES;
        }

        // Wrapper methods:

        public static int get_last_error() { return tsil_shmem_api_get_last_error(); }

        /// <summary>
        /// Must be called before create, open or any read or write, because the native layer uses
        /// this name to find the region. The name is sent as UTF-8 bytes with a terminating zero
        /// added here.
        /// </summary>
        public static int set_shmem_name(string _lpSHMEMname) 
        {
            byte[] ptrCHARstring = StrToByteArray(_lpSHMEMname);
            return tsil_shmem_api_set_shmem_name(ptrCHARstring); 
        }

        /// <summary>
        /// Used by the creating process; other processes call open with the same size after setting
        /// the same name.
        /// </summary>
        public static int create(int _theSIZEbytes) { return tsil_shmem_api_create_shmem(_theSIZEbytes); }

        public static int open(int _theSIZEbytes) { return tsil_shmem_api_open_shmem(_theSIZEbytes); }

        public static int close() { return tsil_shmem_api_close_shmem(); }

        public static int bytes_available() { return tsil_shmem_api_bytes_available(); }

        /// <summary>
        /// The offset is in bytes and the count is in items; with 8 items at offset 76 the write
        /// covers bytes 76 to 107, so a following real4 block can start at 108.
        /// </summary>
        public static int write_int32_array(int _theSHMEMoffset, int _numARRAYitems, int[] _lpINT32array) 
        { 
            return tsil_shmem_api_write_int32_array(_theSHMEMoffset, _numARRAYitems, _lpINT32array);
        }

        /// <summary>
        /// The caller owns the array and it must hold at least the requested number of items,
        /// because the native call fills it in place.
        /// </summary>
        public static int read_int32_array(int _theSHMEMoffset, int _numARRAYitems, int[] _lpINT32array) 
        {
            return tsil_shmem_api_read_int32_array(_theSHMEMoffset, _numARRAYitems, _lpINT32array);
        }

        /// <summary>
        /// Four-byte floats use the same byte-offset arithmetic as the int32 calls: 8 items take up
        /// 32 bytes.
        /// </summary>
        public static int write_real4_array(int _theSHMEMoffset, int _numARRAYitems, float[] _lpREAL4array) 
        {
            return tsil_shmem_api_write_real4_array(_theSHMEMoffset, _numARRAYitems, _lpREAL4array);
        }

        public static int read_real4_array(int _theSHMEMoffset, int _numARRAYitems, float[] _lpREAL4array)
        {
            return tsil_shmem_api_read_real4_array(_theSHMEMoffset, _numARRAYitems, _lpREAL4array);
        }

        /// <summary>
        /// Returns the native result unchanged; callers compare it against Success or Error
        /// themselves.
        /// </summary>
        public static int write_string(int _theSHMEMoffset, int _maxSTRINGlen, string _lpCHARstring)
        { 
            byte[] ptrCHARstring = StrToByteArray(_lpCHARstring);
            return tsil_shmem_api_write_string_type(_theSHMEMoffset, _maxSTRINGlen, ptrCHARstring);
        }

        public static string read_string(int _theSHMEMoffset, int _maxSTRINGlen)
        {
            int n_stringlength=0;
            // The 4096-byte buffer is shared by every read; the length check below keeps the
            // requested maximum plus one terminating byte inside it, so a request of 4095 passes
            // and 4096 returns null.
            byte[] ptrCHARstring=new byte[4096];  // Max string buffer size

            // This placeholder is never returned on any path below; every return is either null or
            // the decoded text.
            string mystring = "null";

            if (_maxSTRINGlen > (4096-1) ) {
                return null;
            }
            else {
                n_stringlength = tsil_shmem_api_read_string_type(_theSHMEMoffset, _maxSTRINGlen, ptrCHARstring);
                if (n_stringlength < 1) {
                    return null;
                }
                else {
                    // Only the count of bytes reported by the native call is decoded, so unused
                    // buffer bytes never reach the string; a count of zero or below returns null
                    // instead of an empty string.
                    mystring = System.Text.Encoding.UTF8.GetString(ptrCHARstring, 0, n_stringlength);
                    return mystring;                    
                }
            }
        }


        public static int write_fixed_length_string(int _theSHMEMoffset, int _maxSTRINGlen, string _lpCHARstring, string _lpPADarray)
        {
            byte[] ptrCHARstring;

            // A non-null pad string is converted to UTF-8 bytes and handed over as the pad; "\0"
            // begins with a zero byte, so the field is filled out with null characters.
            if (_lpPADarray != null) {
                ptrCHARstring = StrToByteArray(_lpCHARstring);
                byte[] ptrPADarray = StrToByteArray(_lpPADarray);
                return tsil_shmem_api_write_fixed_string_type(_theSHMEMoffset, _maxSTRINGlen, ptrCHARstring, ptrPADarray);
            }
            else if (_lpPADarray == null) {
                ptrCHARstring = StrToByteArray(_lpCHARstring);
                return tsil_shmem_api_write_fixed_string_type(_theSHMEMoffset, _maxSTRINGlen, ptrCHARstring, null);
            }
            else
            { 
                return SHMEM.Error;
            }
        }

        public static string read_fixed_string(int _theSHMEMoffset, int _maxSTRINGlen, string _lpPADarray)
        {
            int n_stringlength = 0;
            byte[] ptrCHARstring = new byte[4096];  // Max string buffer size
            byte[] ptrPADarray;
            string mystring = "null";

            // Same bound as read_string: the maximum length plus a terminator must fit in the
            // 4096-byte buffer, so anything above 4095 returns null before any native call.
            if (_maxSTRINGlen > (4096 - 1))
            {
                return null;
            }

            // The pad is only encoded when one is given; otherwise null goes to the native call,
            // as on the write side.
            if (_lpPADarray != null) {
               ptrPADarray = StrToByteArray(_lpPADarray);
               n_stringlength = tsil_shmem_api_read_fixed_string_type(_theSHMEMoffset, _maxSTRINGlen, ptrCHARstring, ptrPADarray);
                if (n_stringlength < 1) {
                    return null;
                }
                else {
                    // A zero or negative length from the native call means nothing was read and
                    // gives null; otherwise exactly that many bytes are decoded as UTF-8.
                    mystring = System.Text.Encoding.UTF8.GetString(ptrCHARstring, 0, n_stringlength);
                    return mystring;                    
                }
            }
            else if (_lpPADarray == null) {
               n_stringlength = tsil_shmem_api_read_fixed_string_type(_theSHMEMoffset, _maxSTRINGlen, ptrCHARstring, null);
                if (n_stringlength < 1) {
                    return null;
                }
                else {
                    mystring = System.Text.Encoding.UTF8.GetString(ptrCHARstring, 0, n_stringlength);
                    return mystring;                    
                }
            }
            else { return mystring; }
        }
    }
}
