using System;
using System.Collections.Specialized;
using System.Configuration;
using log4net;

namespace Live_for_G15.Controller
{
    /// <summary>
    /// Where the game's InSim listens and its admin password, read from the program's settings
    /// file (LFG.exe.config); a setting that is missing keeps its default.
    /// </summary>
    class LFGConfiguration
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string host = "127.0.0.1";
        private int port = 29999;
        private string adminPass = "";

        public string Host
        {
            get { return host; }
        }

        public int Port
        {
            get { return port; }
        }

        public string AdminPass
        {
            get { return adminPass; }
        }

        public LFGConfiguration()
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            if (settings["LFSHost"] != null)
            {
                host = settings["LFSHost"];
            }
            if (settings["LFSHostPort"] != null)
            {
                port = Int32.Parse(settings["LFSHostPort"]);
            }
            if (settings["AdminPass"] != null)
            {
                adminPass = settings["AdminPass"];
            }
            if (log.IsInfoEnabled)
            {
                log.Info("Configuration read: " + this);
            }
        }

        public override string ToString()
        {
            // The admin password is not written to the log.
            return String.Format("Host={0} Port={1}", host, port);
        }
    }
}
