using System;

using System.Net.Sockets;
using System.Net;

namespace GarmeLio
{
    /// <summary>
    /// All state is static, so every DataReader instance shares one socket, address, port and
    /// timeout.
    /// </summary>
    public class DataReader
    {
        static Socket theMCASTsocket;

        static IPAddress theMCASTaddress;   // IP Address of host

        static MulticastOption theMCASToption;

        static bool flgSOCKETok = false;

        static string theMCASTinterface = "DEFAULT";

        static int theMCASTport = 6666;

        /// <summary>
        /// Receive timeout in milliseconds, applied to the socket before each receive.
        /// </summary>
        static int theTIMEout = 5000;	// 5 secs

        /// <summary>
        /// Returns 0 when the socket is usable and -1 otherwise. If a socket is already open, no
        /// new one is started and 0 is returned.
        /// </summary>
        public int open_client(int _theSERVERport, string _lpSERVERaddr, string _lpINTERFACEaddr)
        {
        	bool bret = true;
        
			theMCASTaddress = IPAddress.Parse( _lpSERVERaddr );

			theMCASTport = _theSERVERport;
			theMCASTinterface = _lpINTERFACEaddr;

			// The loop body runs at most once: it either breaks on failure or breaks after the
			// first attempt.
			while (!flgSOCKETok)
			{
				start_client();

				if (!flgSOCKETok)
					{ bret = false; break; }
					
				break;
			}

        	if (!bret)
        		return -1;
        		
        	return 0;
        }
        
        
        /// <summary>
        /// Failures are printed to the console and reported only through flgSOCKETok, never by an
        /// exception.
        /// </summary>
        public void start_client()
        {


			try
			{
				theMCASTsocket = new Socket(AddressFamily.InterNetwork,
					SocketType.Dgram, ProtocolType.Udp);

                // Bind to interface on local box
                IPAddress localIP;
                EndPoint clientIP;

				// The interface string must parse as an IP address, so the initial "DEFAULT" value
				// throws and leaves flgSOCKETok false.
				localIP = IPAddress.Parse(theMCASTinterface);
			    clientIP = new IPEndPoint(IPAddress.Any, theMCASTport);
    			// The socket binds to any address on the group's port, since a socket bound to a
    			// unicast address receives no multicast datagrams, then joins the group on the
    			// interface.
    			theMCASTsocket.Bind(clientIP);

                // Multi-Cast option
                theMCASToption = new MulticastOption(theMCASTaddress, localIP);

                // Join the multicast group
				theMCASTsocket.SetSocketOption(SocketOptionLevel.IP,
					SocketOptionName.AddMembership,
					theMCASToption);


				// Everything went OK
                flgSOCKETok = true;

			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				theMCASTsocket?.Close();
				
				// Something went wrong
				flgSOCKETok = false;
			}
   
        }

        public void set_time_out(int _theMILLIsecs)
        {
            theTIMEout = _theMILLIsecs;
        }

        // This routine only called once, after client is done
        public void close_client()
        {
            // The socket is closed only if it opened successfully, and the flag is cleared either
            // way.
            if (flgSOCKETok)
			    theMCASTsocket.Close();
			    
			flgSOCKETok = false;
        }

        public bool client_is_open()
        {
            return flgSOCKETok;
        }

        /// <summary>
        /// Returns the number of bytes received, or -1 on a timeout or any other receive error. The
        /// socket must already be open.
        /// </summary>
        public int receive_byte_array(
            byte[] _lpBYTEarray
            )
        {
        	bool bret = true;
            int numRET = -1;

            // Any interface on the local machine
            EndPoint server;
            server = new IPEndPoint(IPAddress.Any, 0);

			// The timeout is set on every call, so a change made with set_time_out applies from
			// the next receive.
			theMCASTsocket.SetSocketOption(SocketOptionLevel.Socket,
											SocketOptionName.ReceiveTimeout,
											theTIMEout);

			try {
				// One datagram fills the given array. The sender's endpoint is written into server
				// and then discarded.
				numRET = theMCASTsocket.ReceiveFrom(_lpBYTEarray, ref server);	// FROM
			}
			catch (Exception) {
				bret = false;
			}


			if (!bret)
				numRET = -1;

			return numRET;
        }
    }
}
