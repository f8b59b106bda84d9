/*
 * Keeps a background connection to a VPN client's local management socket and answers its password
 * prompts with the supplicant's authenticated credentials. Connect starts a thread running
 * TryConnect, which retries the TCP connection every 100 ms, then polls for incoming text, hands
 * each received chunk to ParseRequest and sends back the lines that getResponse builds. The
 * connected flag is shared by the two inner loops and Disconnect: clearing it drops the thread
 * back into the reconnect loop. Connection changes reach the Supplicant through VPNConnected, and
 * Stop aborts the thread and closes the socket.
 */
using System;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using log4net;

namespace lanbelio.supplicant.applicationSupplicant.core
{
    public class VPNManagementClient
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(VPNManagementClient)); 
        /// <summary>
        /// Runs TryConnect; a new thread is created on each Connect call.
        /// </summary>
        private Thread vpnThread;
        /// <summary>
        /// Replaced by a fresh socket on every connection attempt, so Stop and Disconnect close
        /// whichever socket is current.
        /// </summary>
        private Socket server;
        private IPEndPoint endPoint;        //VPN client management address
        private Supplicant supplicant;
        /// <summary>
        /// Shared between the reconnect loop, the receive loop and Disconnect; true only after a
        /// successful Socket.Connect.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Only ever set to true in this class, so the outer loop of TryConnect keeps running until
        /// Stop aborts the thread.
        /// </summary>
        private bool tryConnect = false;
        public VPNManagementClient(Supplicant supplicant) {
            this.supplicant = supplicant;
            endPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 4593);
        }

        /// <summary>
        /// Aborting first means the loop is no longer running to open another socket after this
        /// close.
        /// </summary>
        public void Stop() {
            if (vpnThread != null)
                vpnThread.Abort();
            if (server != null)
                server.Close();

        }

        #region Public

        /// <summary>
        /// Returns true as soon as the thread has started, before any connection exists; the actual
        /// outcome arrives later through supplicant.VPNConnected.
        /// </summary>
        public bool Connect()
        {
            try
            {
                tryConnect = true;
                vpnThread = new Thread(new ThreadStart(TryConnect));
                vpnThread.Start();
                return true;
            }
            catch (Exception)
            {
                vpnThread.Abort();
                return false;
            }
        }
        #endregion
        #region Private
        private void TryConnect()
        {
            // One buffer is reused for every read; a read returns at most 1024 bytes, and each
            // chunk is parsed on its own.
            byte[] receiveBytes = new byte[1024];
            while (tryConnect)
            {
                while (!connected)
                {
                    try
                    {
                        server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        // On a SocketException the socket is closed and the attempt repeats after
                        // 100 ms, with no limit on retries.
                        server.Connect(endPoint);
                        connected = true;
                        supplicant.VPNConnected(true);
                    }
                    catch (SocketException)
                    {
                        server.Close();
                        Thread.Sleep(100);
                    }
                }
                while (connected)
                {
                    try
                    {
                        // Poll waits 1000 microseconds (1 ms); when nothing is readable the loop
                        // sleeps a full second before checking again.
                        if (server.Poll(1000, SelectMode.SelectRead))
                        {
                            int bytes = server.Receive(receiveBytes);
                            // Receive returning 0 after Poll reported the socket readable means
                            // the VPN client closed the connection.
                            if (bytes == 0)
                            {
                                log.Debug("Disconnected from VPN Client");
                                Disconnect();
                                break;
                            }
                            String request = Encoding.ASCII.GetString(receiveBytes, 0, bytes);
                            string[] response;
                            // Only a chunk holding a password request produces a response; each
                            // response line already ends in CRLF and goes out in its own Send
                            // call.
                            if (ParseRequest(request, out response))
                            {
                                log.Debug("Sending username/password to VPN Client");
                                foreach (string s in response)
                                    server.Send(Encoding.ASCII.GetBytes(s));
                            }
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                        // Catches a dropped connection even when no read has failed.
                        if (!server.Connected)
                        {
                            log.Debug("Disconnected from VPN Client");
                            Disconnect();
                        }
                    }
                    catch (SocketException)
                    {
                        // The VPN client went away without closing, connect to it again
                        log.Debug("Disconnected from VPN Client");
                        Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Finds each token made of '&gt;' followed by capital letters and acts on the first
        /// "&gt;PASSWORD" token, returning getResponse's result; other tokens are skipped, and a
        /// chunk with no such token returns false with a null response. For example, a chunk
        /// containing "&gt;INFO" and then "&gt;PASSWORD:" skips the first match and answers the
        /// second.
        /// </summary>
        private bool ParseRequest(string request, out string[] response)
        {
            //">PASSWORD:"          Request for username and password.
            Match m = Regex.Match(request, @">[A-Z]+");
            response = null;
            while (m.Success)
            {
                switch (m.ToString())
                {
                    case ">PASSWORD":
                        log.Debug("Received username/password request from VPN Client");
                        return getResponse(out response);
                }
                m = m.NextMatch();
            }
            return false;
        }

        /// <summary>
        /// Blocks the socket thread: if no user is authenticated it starts authentication, then
        /// checks once a second. If authentication stops without producing a user, the answer is a
        /// SIGHUP signal command instead of credentials; otherwise it is a username line and a
        /// password line, both tagged "Auth", with the password taken from the user's key.
        /// </summary>
        private bool getResponse(out string[] response) {
            if (supplicant.authenticatedUser == null)
                supplicant.Authenticate();
            while (supplicant.authenticatedUser == null)
            {
                if (!supplicant.authenticating) {
                    response = new string[] { "signal SIGHUP\r\n" };
                    return true;
                }
                Thread.Sleep(1000);
            } 
            response = new string[] { "username \"Auth\" " + supplicant.authenticatedUser.username + "\r\n",
                                  "password \"Auth\" " + supplicant.authenticatedUser.key + "\r\n" };
            return true;
        }

        private void Disconnect()
        {
            // Clearing the flag first makes the receive loop exit so the outer loop starts
            // reconnecting.
            connected = false;
            server.Close();
            supplicant.VPNConnected(false);
        }
        #endregion
    }
}
