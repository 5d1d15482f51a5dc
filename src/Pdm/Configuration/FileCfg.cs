using Briteza.Base.Configuration;
using Briteza.Base.DataHandler;
using Briteza.Base.Object;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Briteza.Pdm.Configuration
{
    /// <summary>
    /// Where an extraction rule reads its value: the drawing's title block, its detail table, or
    /// the server's attributes (never read from the file).
    /// </summary>
    public enum ExtractLocType
    {
        TITLE_BLOCK = 0,
        DETAIL_TABLE = 1,
        SVR_ATTR = 2,
    }

    /// <summary>
    /// Reads the configuration files of the common configuration folder: each a JSON array of flat
    /// objects, one rule an object.
    /// </summary>
    internal static class CfgFile
    {
        public static IList<BritezaObject> Load(String _strFileName)
        {
            String strPath = Path.Combine(SinglePathMgr.GetInstance().GetCachePath_CommCfg(), _strFileName);
            return JsonConvert.DeserializeObject<List<Dictionary<String, String>>>(File.ReadAllText(strPath)).Select(dic =>
            {
                BritezaObject obj = new BritezaObject();
                foreach (KeyValuePair<String, String> kvp in dic)
                {
                    obj.SetPropVal(kvp.Key, kvp.Value);
                }
                return obj;
            }).ToList();
        }

        /// <summary>
        /// The rules whose "ext" is the real extension of the path.
        /// </summary>
        public static IEnumerable<BritezaObject> OfExt(IList<BritezaObject> _lstCfg, String _strPathOrExt)
        {
            String strExt = FileHelper.GetFileRealExtention(_strPathOrExt);
            return _lstCfg.Where(obj => obj.GetPropVal("ext").Equals(strExt, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sets the target property from the first rule whose "regex" matches the entity's "prop".
        /// </summary>
        public static void MatchFirstRule(IList<BritezaObject> _lstRule, BritezaObject _entity, String _strTargetProp)
        {
            BritezaObject rule = _lstRule.FirstOrDefault(obj => Regex.IsMatch(_entity.GetPropVal(obj.GetPropVal("prop")), obj.GetPropVal("regex"), RegexOptions.IgnoreCase));
            if (rule != null)
            {
                _entity.SetPropVal(_strTargetProp, rule.GetPropVal(_strTargetProp));
            }
        }
    }

    public class SingleFileTypeCfg
    {
        private static readonly SingleFileTypeCfg m_instance = new SingleFileTypeCfg();
        private readonly IList<BritezaObject> m_lstCfg = CfgFile.Load("FileTypeCfg.json");

        public static SingleFileTypeCfg GetInstance() { return m_instance; }

        public Boolean IsChooseExtract(String _strFileExt) { return this._IsChoose(_strFileExt, "extract"); }
        public Boolean IsChooseWrite(String _strFileExt) { return this._IsChoose(_strFileExt, "write"); }
        public Boolean IsChooseSignature(String _strFileExt) { return this._IsChoose(_strFileExt, "signature"); }

        private Boolean _IsChoose(String _strFileExt, String _strOperation)
        {
            return CfgFile.OfExt(m_lstCfg, _strFileExt).Any(obj => obj.GetPropVal(_strOperation) == "1");
        }
    }

    public class SingleFileIntegrationCfg
    {
        private static readonly SingleFileIntegrationCfg m_instance = new SingleFileIntegrationCfg();
        private readonly IList<BritezaObject> m_lstCfg = CfgFile.Load("FileIntegrationCfg.json");

        public static SingleFileIntegrationCfg GetInstance() { return m_instance; }

        /// <summary>
        /// The entry of the integration type for the file's real extension, or null.
        /// </summary>
        public BritezaObject GetIntegrationCfg(String _strIntegrationType, String _strPathFile, out Boolean _b64Bit)
        {
            BritezaObject obj = CfgFile.OfExt(m_lstCfg, _strPathFile).FirstOrDefault(cfg => cfg.GetPropVal("integrationType").Equals(_strIntegrationType, StringComparison.OrdinalIgnoreCase));
            _b64Bit = obj != null && obj.GetPropVal("b64Bit") == "1";
            return obj;
        }
    }

    public class SingleFileExtractCfg
    {
        private static readonly SingleFileExtractCfg m_instance = new SingleFileExtractCfg();
        private readonly IList<BritezaObject> m_lstCfg = CfgFile.Load("FileExtractCfg.json");

        public static SingleFileExtractCfg GetInstance() { return m_instance; }

        /// <summary>
        /// Copies of the extraction rules of the real extension whose matchclass is the class type,
        /// or all of them when the class type is "".
        /// </summary>
        public IList<BritezaObject> GetExtractCfg(String _strPathOrExt, String _strClassType)
        {
            return CfgFile.OfExt(m_lstCfg, _strPathOrExt)
                .Where(obj => _strClassType == "" || obj.GetPropVal("matchclass").Equals(_strClassType, StringComparison.OrdinalIgnoreCase))
                .Select(obj => new BritezaObject(obj)).ToList();
        }
    }

    public class SingleFileWriteCfg
    {
        private static readonly SingleFileWriteCfg m_instance = new SingleFileWriteCfg();
        private readonly IList<BritezaObject> m_lstCfg = CfgFile.Load("FileWriteCfg.json");

        public static SingleFileWriteCfg GetInstance() { return m_instance; }

        public IList<BritezaObject> GetWriteCfg(String _strPathFile)
        {
            return CfgFile.OfExt(m_lstCfg, _strPathFile).ToList();
        }
    }
}
