/*
 * Listens on a UDP port for plain-text server announcements on the local network and raises an
 * event the first time each announced address is seen. The constructor binds the socket on all
 * local interfaces; if that fails, the socket stays null, a message box is shown and
 * StartListening returns without doing anything. StartListening runs ListenForServers on a
 * background thread, which parses each packet and records reported addresses. StopListening clears
 * the loop flag and closes the socket so a blocked receive ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;



namespace ValviTor
{
    class ZebServerListener
    {
        Socket m_socket;
        Thread m_listenThread;
        bool m_listen;

        /// <summary>
        /// Addresses already reported. After construction only the listener thread reads or adds to
        /// it, so a repeated announcement never raises the event twice.
        /// </summary>
        List<string> m_discoveredIPAddresses;

        /// <summary>
        /// Raised on the listener thread, so handlers that touch the UI must marshal to their own
        /// thread.
        /// </summary>
        public event EventHandler<ZebServerEventArgs> ZebServerDiscovered;

        public ZebServerListener (int Port)
        {
            try
            {

                m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                m_socket.Bind(new IPEndPoint(IPAddress.Any, Port));

                m_discoveredIPAddresses = new List<string>();
            }
            catch (Exception e)
            {
                m_socket = null;
                System.Windows.MessageBox.Show("Unable to search for local servers. Only the public GarviTor server will be available (This will be OK for most people. If you need to connect to a local server and continue to get this message after restarting please contact GarviTor support).\n\nDeatils: " + e.Message, "Searching for local servers", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }


        }

        public void StartListening ()
        {
           if (m_socket == null)
           {
               return;
           }

           m_listen = true;

            m_listenThread = new Thread(new ParameterizedThreadStart(ListenForServers));
            // Receive blocks until a packet comes, so the thread must not keep the program open.
            m_listenThread.IsBackground = true;
            m_listenThread.Start();

        }

        void ListenForServers(object o)
        {
            byte[] data = new byte[1024];
            while (m_listen)
            {
                try
                {
                    // Reuses one 1024-byte buffer; recv limits decoding to the bytes of this
                    // datagram.
                    int recv = m_socket.Receive(data);

                    string response = Encoding.ASCII.GetString(data, 0, recv);

                    // Example: "ZEBSERVER ipaddress;A endpoint;B" gives tokens "ZEBSERVER",
                    // "ipaddress;A" and "endpoint;B", so url becomes "A" and endpoint "B".
                    string[] keywords = response.Split(' ');

                    string url = "";
                    string endpoint = "";
                    // first keyword should identify this .. ignore if incorrect header id

                    if (keywords[0] == "ZEBSERVER")
                    {
                        for(int i = 1; i < keywords.Length; i ++)
                        {
                            string[] s = keywords[i].Split(';');

                            // Keys match in any case, but the header must be exact. A key token
                            // with no ';' throws at s[1], and the catch drops the whole packet.
                            switch(s[0].ToLower ())
                            {
                                case "ipaddress":
                                    url = s[1];
                                    break;
                                    
                                case "endpoint":
                                    endpoint = s[1];
                                    break;

                                default:
                                    // unknown keyword ..
                                    break;

                            }

                        }

                        // Both values are required. If a key repeats, its last value wins.
                        if ((url != "") && (endpoint != "") && (!m_discoveredIPAddresses.Contains (url)))
                        {
                            // new server
                            m_discoveredIPAddresses.Add(url);
                            Console.WriteLine("Zeb Server discovered at " + url +" (" + endpoint +")");
                            if (ZebServerDiscovered != null)
                            {
                                this.ZebServerDiscovered(this, new ZebServerEventArgs(new ZebServer(url,endpoint)));
                            }

                        }

                    }
                }
                catch(Exception)
                {
                    // could fail for some reason, but ignore this. Just won't provide discovery of servers
                }

            }
        }

        public void StopListening ()
        {
            m_listen = false;
            // Closing the socket ends a blocked Receive, so the thread can exit.
            if (m_socket != null)
            {
                m_socket.Close();
            }
        }

    }
}
