using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;


namespace GarmeLio {
	/// <summary>
	/// All socket state is static, so the process has one multicast sender that open,
	/// send_byte_array and close share. The logging and data-size calls need an instance but touch
	/// no state.
	/// </summary>
	public class DataWriter {
		#region NATIVE_DLL_FUNCTIONS

		[DllImport("TSIL_TCPIP_API.dll")]
		static extern void tsil_tcpip_data_set_size(int _dataITEMScntr);

		[DllImport("TSIL_TCPIP_API.dll")]
		static extern Int32 tsil_tcpip_data_set_value(Int32 _theBUFFERindex, [MarshalAs(UnmanagedType.LPArray)] byte[] _lpDATAvalue);

		[DllImport("TSIL_TCPIP_API.dll")]
		static extern Int32 tsil_tcpip_data_get_buffer([MarshalAs(UnmanagedType.LPArray)] byte[] _lpDATAbuffer);

		[DllImport("TSIL_TCPIP_API.dll")]
		static extern Int32 tsil_tcpip_log_it([MarshalAs(UnmanagedType.LPArray)] byte[] log_message);

		[DllImport("TSIL_TCPIP_API.dll")]
		static extern Int32 tsil_tcpip_log_error([MarshalAs(UnmanagedType.LPArray)] byte[] log_message);

		#endregion

		#region STATIC_PROPERTIES

		private static bool flgSOCKETok = false;

		private static int theLASTerror = 0;

		private static string theMCASTinterface = "DEFAULT";

		private static int theMCASTport = 6666;

		private static Socket theMCASTsocket;
		private static IPAddress theMCASTaddress;
		#endregion

		#region UTILITIES
		public static byte[] StrToByteArray(string str) {
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			byte[] myBYTES = new byte[encoding.GetByteCount(str) + 1];
			encoding.GetBytes(str, 0, str.Length, myBYTES, 0);
			return myBYTES;
		}
		#endregion

		#region STATIC_FUNCTIONS
		/// <summary>
		/// Returns 0 once the group is joined and -1 otherwise. Address, port and interface are
		/// stored before the join, so get_port and get_interface report the new values even when
		/// the join fails. IPAddress.Parse throws on a malformed group address, and that exception
		/// is not caught here.
		/// </summary>
		public static Int32 open(int _theSERVERport, string _lpSERVERaddr, string _lpINTERFACEaddr) {
			bool myRETval = true;
			int mySTATE = 0;

			theMCASTaddress = IPAddress.Parse(_lpSERVERaddr);

			theMCASTport = _theSERVERport;

			theMCASTinterface = _lpINTERFACEaddr;

			//  Establish the UDP multicast connection.
			while ( flgSOCKETok == false ) {
				// The loop body runs at most once. If a socket is already open, no new join
				// happens, but the stored address, port and interface have still been replaced.
				mySTATE = join_multicast_group();
				if ( mySTATE != 0 ) {
					myRETval = false;
					break;
				}
				break;
			}

			if ( !myRETval )
				return(-1);
			return (0);
		}

		/// <summary>
		/// Binding to port 0 lets the OS pick the local port. The same interface address selects
		/// the NIC for the group membership, so it must be a literal IP; the initial "DEFAULT" does
		/// not parse and the join returns -1.
		/// </summary>
		private static Int32 join_multicast_group() {
			IPAddress myIFaddr;
			MulticastOption myMULTIopt;
			bool myRETval = true;

			try {
				//  Create a socket and a multicast option using the provided group address and the provided
				//  interface address.

				theMCASTsocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				{
					IPEndPoint myIPEP;

					// Parse the IP address for the interface.
					myIFaddr = IPAddress.Parse(theMCASTinterface);
					//Create a new uninitialized IPEndPoint class using the specified address for the network interface and Port.
					myIPEP = new IPEndPoint(myIFaddr, 0);
					// Bind the socket to the local network interface using the ep object.
					theMCASTsocket.Bind(myIPEP);

					// Define a MulticastOption object specifying the multicast group address and the local IP address.
					myMULTIopt = new MulticastOption(theMCASTaddress, myIFaddr);
				}
				// Enable multicast traffic for the newly-created socket.
				theMCASTsocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, myMULTIopt);
			}
			catch (Exception e) {
				// The exception is printed, not rethrown, so callers only see -1 and the flag
				// stays false.
				Console.WriteLine("\n {0}", e);
				theMCASTsocket?.Close();
				myRETval = false;
			}

			if ( !myRETval )
				return(-1);

			//  socket is good so set the flag.
			flgSOCKETok = true; //  socket is good.

			return (0);
		}

		/// <summary>
		/// Returns the requested size after a send, or -1 when the socket is closed or SendTo
		/// throws. A size larger than the array makes SendTo throw, which also yields -1.
		/// </summary>
		public static Int32 send_byte_array(byte[] _lpBYTEarray, Int32 _theARRAYsize) {
			Int32 myCNTR = -1;

			try {
				//  If its not open, error.
				while ( flgSOCKETok == true ) {
					// Define an endpoint for our peer.
					IPEndPoint myDEST_EP = new IPEndPoint(theMCASTaddress, theMCASTport);
					// Send multicast packets to the listener.
					theMCASTsocket.SendTo(_lpBYTEarray, _theARRAYsize, SocketFlags.None, myDEST_EP);
					// This is the requested count, not the byte count SendTo returns.
					myCNTR = _theARRAYsize;
					break;
				}
			}
			catch (Exception e) {
				Console.WriteLine("\n {0}", e);
				myCNTR = -1;
			}

			return myCNTR;
		}

		/// <summary>
		/// When the socket is already closed, this call does nothing.
		/// </summary>
		public static void close() {
			//  If its not open, return.
			if ( flgSOCKETok ) {
				//  close the socket.
				theMCASTsocket.Close();

				//  reset the flag.
				flgSOCKETok = false;
			}
		}

		public static bool is_open() { return flgSOCKETok; }

		public static int get_last_error() { return theLASTerror; }

		public static int get_port() { return theMCASTport; }

		/// <summary>
		/// Throws NullReferenceException if open has never been called, because the address is only
		/// set there.
		/// </summary>
		public static string get_address() { return theMCASTaddress.ToString(); }

		public static string get_interface() { return theMCASTinterface; }

		#endregion

		#region INSTANCE_FUNCTIONS
		public void log_it( string _text ) {
			byte[] myARRAY;

			//  convert the format string into a byte array for API call.
			myARRAY = StrToByteArray(_text);

			//  call the API function...
			tsil_tcpip_log_it(myARRAY);
		}

		public void log_error( string _text ) {
			byte[] myARRAY;

			//  convert the format string into a byte array for API call.
			myARRAY = StrToByteArray(_text);

			//  call the API function...
			tsil_tcpip_log_error(myARRAY);
		}

		public void set_data_size(int _dataITEMScntr) { tsil_tcpip_data_set_size(_dataITEMScntr); }
		#endregion
	}
}
