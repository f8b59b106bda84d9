/*
 * Runs an EAP authentication exchange with a configured authenticator endpoint on a background
 * thread and reports the outcome to the owning Supplicant. Authenticate stores the SIM client and
 * starts RunAuthentication. That method reads the IMSI from the SIM and sends a start message. It
 * then alternates between sending over EapClient and letting EAPHandler build the next message,
 * until a Success or Failure code arrives. The endpoint must be set first, by the three-argument
 * constructor or by ChangeAuthSupplicant, and Stop aborts the worker thread.
 */
using System;
using System.Net.Sockets;
using System.Net;

using log4net;

using eap;
using lanbelio.supplicant.applicationSupplicant.eapCommunicator;

namespace lanbelio.supplicant.applicationSupplicant.core
{
    public class Communicator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Communicator));

        public System.Threading.Thread communicatorThread;
        private SimClient simSupplicant;
        private Supplicant supplicant;
        
        /// <summary>
        /// Stays null after the one-argument constructor until ChangeAuthSupplicant succeeds, and
        /// RunAuthentication and both getters read it.
        /// </summary>
        private IPEndPoint authenticatorAddress;

        public Communicator(Supplicant supplicant)
        {
            this.supplicant = supplicant;
        }

        public Communicator(String ipAddress, int port, Supplicant supplicant)
            : this(supplicant)
        {
            authenticatorAddress = new IPEndPoint(IPAddress.Parse(ipAddress), port);
        }

        /// <summary>
        /// Requires authenticatorAddress to be set, as the text form is taken from it directly.
        /// </summary>
        public String GetAuthSupplicantAddress()
        {
            return authenticatorAddress.Address.ToString();
        }

        public int GetAuthSupplicantPort()
        {
            return authenticatorAddress.Port;
        }

        /// <summary>
        /// Returns true both when the endpoint changes and when it already equals the new one, so
        /// only unparsable input gives false and leaves the old endpoint in place. A port such as
        /// "70000" passes int.TryParse, but the IPEndPoint constructor throws for ports outside 0
        /// to 65535, and that exception reaches the caller.
        /// </summary>
        public bool ChangeAuthSupplicant(string address, string port)
        {
            IPAddress newAddress;
            int newPort;

            bool ipOk = IPAddress.TryParse(address, out newAddress);
            bool portOk = int.TryParse(port, out newPort);

            if (ipOk && portOk)
            {
                IPEndPoint ep = new IPEndPoint(newAddress, newPort);
                // An equal endpoint is accepted without reassigning or logging.
                if (ep.Equals(this.authenticatorAddress))
                    return true;
                this.authenticatorAddress = ep;
                log.Debug("Authenticator address changed to " + address + ":" + port);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on communicatorThread. Every exit path calls AuthenticationComplete exactly once,
        /// so the Supplicant's authenticating flag is cleared whether the IMSI read fails, the
        /// transport returns null, or the loop ends.
        /// </summary>
        private void RunAuthentication()
        {
            bool run = true;

            EAPHandler threadHandler = new EAPHandler(simSupplicant);
            EapClient client = new EapClient(this.authenticatorAddress);

            EAPMessage receivedMessage = new EAPSuccessFailureMessage(Code.Failure);

            // Start authentication
            EAPResponseStart startMessage = new EAPResponseStart();
            byte[] identity;
            // Without an IMSI there is no identity for the start message, so the attempt is
            // reported as failed before anything is sent.
            if (!simSupplicant.GetIMSI(out identity))
            {
                this.supplicant.AuthenticationComplete(false);
                return;
            }
            startMessage.SetIdentity(identity);
            startMessage.SetSelectedVersion(1);
            byte[] nonce = startMessage.GenerateNonce();

            // The handler is given the same IMSI, version and nonce that went into the start
            // message, so it can match later server messages against what was offered. Only
            // version 1 is offered and selected.
            threadHandler.imsi = identity;
            threadHandler.selectedVersion = 1;
            threadHandler.versionList = new short[] { 1 };
            threadHandler.nonce = nonce;
            EAPMessage messageToSend = startMessage;
            
            while (run)
            {
                log.Info("Sending " + messageToSend.ToString());
                receivedMessage = client.Send(messageToSend);
                if (receivedMessage == null)
                {
                    this.supplicant.AuthenticationComplete(false);
                    return;
                }
                log.Info("Received " + receivedMessage.ToString());
                // The next message is built before the terminal check, so the reply produced for a
                // Success or Failure message is never sent.
                messageToSend = threadHandler.HandleMessage(receivedMessage);

                if (receivedMessage.code.Equals(Code.Success) || receivedMessage.code.Equals(Code.Failure))
                    run = false;
            }

            // Success is reported only if the last message received carried Code.Success.
            this.supplicant.AuthenticationComplete(receivedMessage.code.Equals(Code.Success));
        }

        public void Stop()
        {
            if(communicatorThread != null)
                communicatorThread.Abort();
        }

        /// <summary>
        /// Returns as soon as the thread starts, so true means only that authentication began; the
        /// result arrives later through Supplicant.AuthenticationComplete.
        /// </summary>
        public bool Authenticate(SimClient simSupplicant)
        {
            this.simSupplicant = simSupplicant;
            try
            {
                
                communicatorThread = new System.Threading.Thread(new System.Threading.ThreadStart(RunAuthentication));
                communicatorThread.Start();
                return true;
            }
            catch (Exception)
            {
                communicatorThread.Abort();
                return false;
            }
        }
    }
}
