using System;
using System.IO;

namespace Briteza.Base.Configuration
{
    /// <summary>
    /// The cache folders, both under the running program's own directory. The external
    /// integration program finds the configuration folder as the sibling of its parameter folder.
    /// </summary>
    public class SinglePathMgr
    {
        private static readonly SinglePathMgr m_instance = new SinglePathMgr();

        public static SinglePathMgr GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// The common configuration folder.
        /// </summary>
        public String GetCachePath_CommCfg()
        {
            return Path.Combine(AppContext.BaseDirectory, "CommCfg");
        }

        /// <summary>
        /// Where the parameter files for the external integration program go.
        /// </summary>
        public String GetCacheIntegrationPath_App()
        {
            return Path.Combine(AppContext.BaseDirectory, "Integration");
        }
    }
}
