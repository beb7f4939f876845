/*
 * Holds one shared list of startup results, each a message with a success flag, reachable through
 * a lazily created singleton.
 */
using System.Collections.Generic;

namespace CalraNor
{
    public class RenbeviaInitManager
    {
        #region singleton
        private static RenbeviaInitManager instance;

        public static RenbeviaInitManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RenbeviaInitManager();
                }

                return instance;
            }
        }

        private RenbeviaInitManager()
        {
        }
        #endregion

        /// <summary>
        /// The list is created with the singleton and has no locking, so it should only be used
        /// from one thread at a time.
        /// </summary>
        public List<RenbeviaInitInfo> ListInitInfo = new List<RenbeviaInitInfo>();
    }

    /// <summary>
    /// Plain record of one startup step: InitMsg describes it and InitStatus tells whether it
    /// succeeded.
    /// </summary>
    public class RenbeviaInitInfo
    {
        public string InitMsg
        {
            get
            {
                return initMsg;
            }

            set
            {
                this.initMsg = value;
            }
        }

        public bool InitStatus
        {
            get
            {
                return initStatus;
            }

            set
            {
                this.initStatus = value;
            }
        }

        private string initMsg;
        private bool initStatus;
    }
}
