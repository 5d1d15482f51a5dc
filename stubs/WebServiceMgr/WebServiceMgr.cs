// Stand-in for the client of the PDM server, which can't be had here. Queries read the objects of
// a class from a local data folder (WebData/<class>.json beside the program), one JSON array of
// BritezaObject a class; a class with no file has no objects.
using Briteza.Base.Object;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Briteza.Base.WebServiceMgr
{
    public class WebQueryMgr
    {
        public WebQueryMgr(BritezaObject _objUser)
        {
        }

        public IList<T> QueryObject<T>(String _strClassName)
        {
            String strPath = Path.Combine(AppContext.BaseDirectory, "WebData", _strClassName + ".json");
            return File.Exists(strPath) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(strPath)) : new List<T>();
        }
    }

    /// <summary>
    /// Only constructed by the library; no call of it reaches the server.
    /// </summary>
    public class WebPersistenceMgr
    {
        public WebPersistenceMgr(BritezaObject _objUser)
        {
        }
    }
}
