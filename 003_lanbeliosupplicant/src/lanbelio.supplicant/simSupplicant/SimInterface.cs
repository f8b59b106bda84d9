using SCLib;
using static lanbelio.supplicant.simSupplicant.SIM;
using Utility;


namespace lanbelio.supplicant.simSupplicant
{
    public abstract class SimInterface
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SimInterface));
        protected ApduResponse response;

        #region Abstract Interface methods

        public abstract bool RunGSMAlgorithm(byte[] rand);

        public abstract ApduResponse TransmitAPDU(CardCommand command);

        public abstract void SetInterfaceName(string interfaceName);

        public abstract bool IsReady();

        public abstract bool Connect();

        public abstract bool Disconnect();

        public virtual bool Reset()
        {
            return false;
        }
               
        #endregion

        #region Interface Functions for SIM commands

        public bool VerifyCHV(char[] pinCode)
        {
            response = TransmitAPDU(ApduCommands.VerifyCHV(1, pinCode));

            if (response.error)
                return false;
            return true;
        }
        
        /// <summary>
        /// Select a file to work on e.g EF_IMSI etc
        /// </summary>
        /// <param name="file">The file to select</param>
        /// <returns>true on success</returns>
        public bool SelectFile(SIM.DedicatedFile file)
        {
            response = TransmitAPDU(ApduCommands.Select(file));

            if (response.error) 
                return false;
            return true;
            
        }

        /// <summary>
        /// Select a file to work on e.g EF_IMSI etc
        /// </summary>
        /// <param name="file">The file to select</param>
        /// <returns>true on success</returns>
        public bool SelectFile(SIM.ElementaryFile file)
        {
            response = TransmitAPDU(ApduCommands.Select(file));

            if (response.error) 
                return false;
            return true;
        }

     
        /// <summary>
        /// Reads the current selected file
        /// </summary>
        /// <param name="length">The length of the data to read</param>
        /// <returns>true on success</returns>
        public bool ReadBinary(int length)
        {
            response = TransmitAPDU(ApduCommands.ReadBinary(0, 0, length));

            
            if (response.error) 
                return false;
            return true;
        }

        /// <summary>
        /// Gets the current ApduResponse of the reader/card
        /// </summary>
        /// <returns>an Apdu response object, must check for null</returns>
        public ApduResponse GetResponse()
        {
            return this.response;
        }

        #endregion

    }

}
