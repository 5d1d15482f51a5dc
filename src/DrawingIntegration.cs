/*
 * Entry points for extracting data from files, writing values back, signing files and reading a
 * title block, each delegating to a new helper instance. In the batch methods, support and
 * configuration are looked up for the first file only and then used for the whole batch. Empty
 * input throws, while unsupported files return null or return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.Object;
using Briteza.Pdm.Configuration;
using Briteza.Base.Configuration;

namespace Briteza.Pdm.EngineIntegration
{
public static class DrawingIntegration
{
    /// <summary>
    /// For parts, the name property is protected during extraction. Config entries that match on
    /// name are switched to a temporary key before extraction, and afterwards each node carrying
    /// that key has its value copied into name. An empty or null list throws; an unsupported file
    /// or a missing config gives null.
    /// </summary>
    public static IList<BritezaGraphNode> Extract_SameExt(IList<string> _lstPathFile, string _strType)
    {
        if (_lstPathFile == null || _lstPathFile.Count == 0)
        {
            throw new Exception(string.Format("请至少指定一个提取文件!"));
        }

        EngineIntegrationHelper helper = new EngineIntegrationHelper();
        if (!IntegrationInfo.IsSupportIntegration(_lstPathFile[0], "Extract"))
        {
            return null;
        }

        var lstObj = SingleFileExtractCfg.GetInstance().GetExtractCfg(_lstPathFile[0], _strType);

        if (lstObj == null || lstObj.Count==0)
        {
            return null;
        }

        bool bPart = _strType.Equals("PlmPart", StringComparison.CurrentCultureIgnoreCase); 
        string strTempName = "*TempName*";
        if (bPart)
        {
            lstObj.ToList().ForEach(objCfg =>
            {
                if (objCfg.GetPropVal("matchprop").Equals("name", StringComparison.CurrentCultureIgnoreCase))
                {
                    objCfg.SetPropVal("matchprop", strTempName);
                }
            });
        }

        var lstWriteInfo = helper.FileExtract(_lstPathFile, lstObj);
        // Checked after extraction; it is true whenever a name entry was renamed above.
        bool bTempName = lstObj.Any(objCfg => objCfg.GetPropVal("matchprop").Equals(strTempName, StringComparison.CurrentCultureIgnoreCase));
        if (bPart && bTempName)
        {
            foreach (var info in lstWriteInfo)
            {
                foreach (var node in info.GetAllNodes())
                {
                    if (node.entity.IsPropDefine(strTempName))
                    {
                        node.entity.SetPropVal("name", node.entity.GetPropVal(strTempName));
                    }
                }
            }
        }

        return lstWriteInfo;
    }


    /// <summary>
    /// The write config is taken from the first key only; an unsupported file or a missing config
    /// makes the call return silently.
    /// </summary>
    public static void Write_SameExt(Dictionary<string, IList<BritezaGraphNode>> _dicFileWriteInfo)
    {
        if (_dicFileWriteInfo == null || _dicFileWriteInfo.Count == 0)
        {
            throw new Exception(string.Format("请至少指定一个反写文件!"));
        }

        EngineIntegrationHelper helper = new EngineIntegrationHelper();
        string strKey = _dicFileWriteInfo.First().Key;
        if (!IntegrationInfo.IsSupportIntegration(strKey, "Write"))
        {
            return;
        }

        var lstTableWrite = SingleFileWriteCfg.GetInstance().GetWriteCfg(strKey);
        if (lstTableWrite == null || lstTableWrite.Count == 0)
        {
            return;
        }

        helper.FileWrite(_dicFileWriteInfo, lstTableWrite);
    }


    /// <summary>
    /// Only the first key's file decides whether the whole batch is supported.
    /// </summary>
    public static void Signature_SameExt(Dictionary<string, IList<BritezaObject>> _dicFileSignatureInfo)
    {
        if (_dicFileSignatureInfo == null || _dicFileSignatureInfo.Count == 0)
        {
            throw new Exception(string.Format("请至少指定一个签名文件!"));
        }


        EngineIntegrationHelper helper = new EngineIntegrationHelper();
        if (!IntegrationInfo.IsSupportIntegration(_dicFileSignatureInfo.First().Key, "Signature"))
        {
            return;
        }

        helper.FileSignature(_dicFileSignatureInfo);
    }

    /// <summary>
    /// Any failure, including one from the support check, is rethrown as a new exception carrying
    /// the original message and the file path. An unsupported file returns null.
    /// </summary>
    public static IList<string> GetTitleBlock(string _strPathFile)
    {
        try
        {
            IList<string> lstData = null;
            EngineIntegrationHelper helper = new EngineIntegrationHelper();
            if (!IntegrationInfo.IsSupportIntegration(_strPathFile, "TitleBlock"))
            {
                return null;
            }

            helper.FileGetTitleBlock(_strPathFile, out lstData);
            return lstData;
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("获取标题栏块失败,原因:{0}\r\n文件:{1}", ex.Message, _strPathFile));
        }
    }
}
}
