/*
 * Sends one EAP message to the authenticator over UDP and returns the parsed reply. Each call
 * opens its own UdpClient, waits up to five seconds for a single datagram, and returns null if
 * that receive fails or times out.
 */
using System;
using System.Net;
using System.Net.Sockets;
using eap;
using log4net;

namespace lanbelio.supplicant.applicationSupplicant.eapCommunicator
{
    /*
     * Responsible for the communication with the
     * Authenticator
     */
    public class EapClient
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EapClient));

        private IPEndPoint authenticatorAddress;

        public EapClient(IPEndPoint authenticator)
        {
            authenticatorAddress = authenticator;
        }
              
        public EAPMessage Send(EAPMessage message)
        {
            UdpClient client = new UdpClient();
            client.Connect(authenticatorAddress);
            client.Client.ReceiveTimeout = 5000; // no answer is a failed login, not a wait without end
            // Connect and Send sit outside the try, so their exceptions reach the caller; only a
            // failed Receive turns into null.
            client.Send(message.GetBytes(), message.Length());
            Byte[] response;
            try
            {
                // The ref argument writes the sender's endpoint back into authenticatorAddress.
                response = client.Receive(ref authenticatorAddress);
            }
            catch (Exception)
            {
                log.Debug("Error connecting to authentication server");
                client.Close();
                return null;
            }
            client.Close();
            EAPMessage ret = EAPMessage.ParseBytes(response);
            return ret;
        }
    }
}
