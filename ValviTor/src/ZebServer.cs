using System;

namespace ValviTor
{
    /// <summary>
    /// A server that can be signed in to: its address and its service endpoint.
    /// </summary>
    public class ZebServer
    {
        public ZebServer(string url, string endpoint)
        {
            Url = url;
            Endpoint = endpoint;
        }

        public string Url { get; private set; }
        public string Endpoint { get; private set; }

        public override string ToString()
        {
            return Url + " (" + Endpoint + ")";
        }
    }

    public class ZebServerEventArgs : EventArgs
    {
        public ZebServerEventArgs(ZebServer server)
        {
            Server = server;
        }

        public ZebServer Server { get; private set; }
    }
}
