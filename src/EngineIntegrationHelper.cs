/*
 * Runs file integration jobs (extraction, write-back, signing and title-block reading) by handing
 * them to a separate executable. Each public method looks up the integration config for the first
 * file, checks that its file type supports the job and that every file exists, then adds its own
 * JSON arguments to the base parameters from _GeneralBaseParam. _StartExeIntegration writes that
 * JSON to a cache file, runs the default or x64 executable on it and collects its standard output.
 * _ParseReturnMsg turns that output into either an exception or a payload. Signing a PDF first
 * refreshes a page-size file in the config cache.
 */
using Briteza.Base.Configuration;
using Briteza.Base.DataHandler;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Pdm.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Briteza.Pdm.EngineIntegration
{
    public class EngineIntegrationHelper
    {
        #region 方法:文件提取

        /// <summary>
        /// 文件提取
        /// </summary>
        /// <param name="_lstPathFile"></param>
        /// <returns></returns>
        public IList<BritezaGraphNode> FileExtract(IList<String> _lstPathFile, IList<BritezaObject> _lstFileExtractCfg)
        {
            Dictionary<String, Object> dicBaseParam;
            Boolean b64Bit;
            // Only the first path selects the config, the 64-bit flag and the support check, so
            // every file in the list runs with the first file's settings, and an empty list throws
            // here. When no config matches, null is returned without starting anything.
            if (!this._GeneralBaseParam(_lstPathFile[0], "Extract", out b64Bit, out dicBaseParam)) { return null; }

            if (!IntegrationInfo.IsSupportIntegration(_lstPathFile[0], "Extract"))
            {
                throw new Exception(String.Format("该文件类型不支持提取!文件:{0}", _lstPathFile[0]));
            }

            //检查文件            
            foreach (String strPathFile in _lstPathFile)
            {
                if (!File.Exists(strPathFile))
                { throw new Exception(String.Format("提取文件不存在!文件:{0}", strPathFile)); }
            }

            //组织Json
            dicBaseParam.Add("lstPathFile", JsonConvert.SerializeObject(_lstPathFile));
            // Both lists are stored as already-serialized JSON strings, so the outer JSON carries
            // nested encoded JSON that must be decoded twice.
            dicBaseParam.Add("extractCfg", JsonConvert.SerializeObject(_lstFileExtractCfg));

            // The reply's errMsg value is later turned back into a string and deserialized again
            // into graph nodes, so the node list must come back as JSON inside that field.
            String strJsonParam = JsonConvert.SerializeObject(dicBaseParam);

            //启动外部集成程序进行提取
            String strJsonReturn = this._StartExeIntegration(strJsonParam, b64Bit);


            //返回数据            
            return JsonConvert.DeserializeObject<IList<BritezaGraphNode>>(Convert.ToString(this._ParseReturnMsg(strJsonReturn)));

        }

        #endregion

        #region 方法:文件反写

        /// <summary>
        /// 文件反写
        /// </summary>
        /// <param name="_dicFileWriteInfo">反写信息，Key文件路径 Value:反写信息</param>
        /// <param name="_lstWriteCfg">反写配置项</param>
        public void FileWrite(Dictionary<String, IList<BritezaGraphNode>> _dicFileWriteInfo, IList<BritezaObject> _lstWriteCfg)
        {
            Dictionary<String, Object> dicBaseParam;
            Boolean b64Bit;
            // First() throws on an empty dictionary; as in FileExtract, only the first key decides
            // config and support, and a missing config ends the call silently.
            if (!this._GeneralBaseParam(_dicFileWriteInfo.First().Key, "Write", out b64Bit, out dicBaseParam)) { return; }

            if (!IntegrationInfo.IsSupportIntegration(_dicFileWriteInfo.First().Key, "Write"))
            {
                throw new Exception(String.Format("该文件类型不支持反写!文件:{0}", _dicFileWriteInfo.First().Key));
            }

            //检查文件
            foreach (KeyValuePair<String, IList<BritezaGraphNode>> kvp in _dicFileWriteInfo)
            {
                // Every key must exist before the executable is started, so one missing file
                // aborts the whole batch.
                if (!File.Exists(kvp.Key))
                { throw new Exception(String.Format("反写文件不存在!文件:{0}", kvp.Key)); }
            }

            //组织Json
            dicBaseParam.Add("fileWriteInfo", JsonConvert.SerializeObject(_dicFileWriteInfo));
            dicBaseParam.Add("writeCfg", JsonConvert.SerializeObject(_lstWriteCfg));
            // Write-back has no result, and its reply matters only because a negative resFlag is
            // thrown as an exception.
            String strJsonParam = JsonConvert.SerializeObject(dicBaseParam);

            //启动外部集成程序进行反写
            String strJsonReturn = this._StartExeIntegration(strJsonParam, b64Bit);

            //解析返回信息
            this._ParseReturnMsg(strJsonReturn);

        }

        #endregion

        #region 方法:文件签名

        /// <summary>
        /// 文件签名
        /// </summary>
        /// <param name="_dicFileSignatureInfo">签名信息,Key:文件路径</param>
        public void FileSignature(Dictionary<String, IList<BritezaObject>> _dicFileSignatureInfo)
        {
            Dictionary<String, Object> dicBaseParam;
            Boolean b64Bit;
            if (!this._GeneralBaseParam(_dicFileSignatureInfo.First().Key, "Signature", out b64Bit, out dicBaseParam)) { return; }

            if (!IntegrationInfo.IsSupportIntegration(_dicFileSignatureInfo.First().Key, "Signature"))
            {
                throw new Exception(String.Format("该文件类型不支持签名!文件:{0}", _dicFileSignatureInfo.First().Key));
            }

            //检查文件
            foreach (KeyValuePair<String, IList<BritezaObject>> kvp in _dicFileSignatureInfo)
            {
                if (!File.Exists(kvp.Key))
                { throw new Exception(String.Format("签名文件不存在!文件:{0}", kvp.Key)); }
            }

            // The page-size table is refreshed only when the first key ends in .pdf, ignoring
            // case, and it is written before the executable starts.
            if(_dicFileSignatureInfo.First().Key.EndsWith(".pdf",StringComparison.CurrentCultureIgnoreCase))
            {
                this._WritePdfPageSizeInfo2File();
            }

            //组织Json
            dicBaseParam.Add("fileSignatureInfo", JsonConvert.SerializeObject(_dicFileSignatureInfo));
            String strJsonParam = JsonConvert.SerializeObject(dicBaseParam);
            
            //启动外部集成程序进行签名
            String strJsonReturn = this._StartExeIntegration(strJsonParam, b64Bit);
            //解析返回信息
            this._ParseReturnMsg(strJsonReturn);

        }

        #endregion

        #region 方法:文件获取标题块

        /// <summary>
        /// 文件获取标题块
        /// </summary>
        /// <param name="_strPathFile"></param>
        /// <param name="_lstTitleBlock"></param>
        public void FileGetTitleBlock(String _strPathFile, out IList<String> _lstTitleBlock)
        {
            // Assigned first because an out parameter must be set on every path, including the
            // early return when no config exists.
            _lstTitleBlock = null;

            if (!IntegrationInfo.IsSupportIntegration(_strPathFile, "TitleBlock"))
            {
                throw new Exception(String.Format("该文件类型不支持获取标题块!文件:{0}", _strPathFile));
            }

            //检查文件
            if (!File.Exists(_strPathFile))
            { throw new Exception(String.Format("获取标题块文件不存在!文件:{0}", _strPathFile)); }

            // Unlike the other operations, support and existence are checked before the config
            // lookup, so an unsupported type throws even when no config matches.
            Dictionary<String, Object> dicBaseParam;
            Boolean b64Bit;
            if (!this._GeneralBaseParam(_strPathFile, "TitleBlock", out b64Bit, out dicBaseParam)) { return; }
            // The path goes in as a plain string, not as nested JSON like the list arguments of
            // the other methods.
            dicBaseParam.Add("pathFile", _strPathFile);

            //组织Json
            String strJsonParam = JsonConvert.SerializeObject(dicBaseParam);

            //启动外部集成程序进行提取数据
            String strJsonReturn = this._StartExeIntegration(strJsonParam, b64Bit);

            //解析返回值
            _lstTitleBlock = JsonConvert.DeserializeObject<IList<String>>(Convert.ToString(this._ParseReturnMsg(strJsonReturn)));
        }

        #endregion

        #region 内部方法

        /// <summary>
        /// 启动外部集成执行
        /// </summary>
        private String _StartExeIntegration(String _strJsonParam, Boolean _b64Bit)
        {
            //第一步:定义启动输入变量
            ProcessStartInfo startInfo = new ProcessStartInfo();

            String strExePath;
            // Both executables are located relative to this assembly's directory, not the working
            // directory; the x64 copy is used when the config lookup set the 64-bit flag.
            if (_b64Bit)
            {
                strExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "x64", "Briteza.Pdm.ExeIntegration_64.exe");
            }
            else
            {
                strExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Briteza.Pdm.ExeIntegration.exe");
            }
            if (!File.Exists(strExePath))
            {
                throw new Exception(String.Format("提取程序不存在!请安装!文件:{0}", strExePath));
            }
            startInfo.FileName = strExePath;

            //将参数Json写入文件，并将参数传送
            String strTmpPath = this._WriteParamJsonInfoToFile(_strJsonParam);

            // Quoted so that a cache path with spaces stays one argument.
            startInfo.Arguments = "\"" + strTmpPath + "\"";

            //第二步：定义输入输出进程
            Process process = new Process();
            process.StartInfo = startInfo;
            // Redirecting the streams requires UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;

            //第三步：启动
            process.Start();

            //第四步：捕获控制台输出，从该信息中分析集成结果
            String strReturn = "";
            // Output is decoded as UTF-8 and read until the child closes its output stream.
            using (StreamReader strOutput = new StreamReader(process.StandardOutput.BaseStream, Encoding.UTF8))
            {
                string strOutputLine = strOutput.ReadLine();

                while (strOutputLine != null)
                {
                    // Trimmed lines that begin with "input" and end with "output", ignoring case,
                    // are dropped, and the rest are joined with no separator. Example: lines
                    // "Input ... output", "{"resFlag":0," and ""errMsg":"[]"}" yield
                    // {"resFlag":0,"errMsg":"[]"}.
                    if (strOutputLine.Trim().StartsWith("input", StringComparison.CurrentCultureIgnoreCase) && strOutputLine.Trim().EndsWith("output", StringComparison.CurrentCultureIgnoreCase))
                    {
                        strOutputLine = strOutput.ReadLine();
                        continue;
                    }
                    strReturn += strOutputLine;
                    strOutputLine = strOutput.ReadLine();
                }
            }

            //第五步：退出进程，清理资源
            process.StandardInput.Flush();
            // Close releases the process handle; it neither waits for nor ends the child.
            process.Close();

            // When the reply is blank, the parameter file is kept and its path goes into the
            // message; it is deleted only after a non-blank reply.
            if (String.IsNullOrWhiteSpace(strReturn))
            {
                throw new Exception(String.Format("集成出错!集成程序未返回具体信息!请反馈给技术开发人员!\r\n参数文件:{0}", strTmpPath));
            }

            File.Delete(strTmpPath);
            return strReturn;
        }

        /// <summary>
        /// 将图框PDF信息输出到文件中
        /// </summary>
        private void _WritePdfPageSizeInfo2File()
        {
            //1、获取缓存目录
            String strCfgCachePath = SinglePathMgr.GetInstance().GetCachePath_CommCfg();

            //2、确定文件名，如果存在则删除
            String strFileName = "PdfPageSize.json";
            // Removed first because the stream below uses CreateNew, which throws on an existing
            // file.
            String strTmpPath = Path.Combine(strCfgCachePath, strFileName);
            if (File.Exists(strTmpPath))
            {
                File.Delete(strTmpPath);
            }

            //3、下载并写入文件
            WebQueryMgr tmpQry = new WebQueryMgr(null);
          
            // The queried SysPdfPageSize objects are serialized together and written as a single
            // line.
            String strJsonContent = JsonConvert.SerializeObject(tmpQry.QueryObject<BritezaObject>("SysPdfPageSize"));
            FileStream fs = new FileStream(strTmpPath, FileMode.CreateNew, FileAccess.ReadWrite);
            StreamWriter swriter = new StreamWriter(fs);
            swriter.WriteLine(strJsonContent);
            swriter.Close();
            fs.Close();         
        }

        /// <summary>
        /// 将参数Json信息写入文件，该文件供外部集成程序处理
        /// </summary>
        /// <param name="_strJsonParam"></param>
        /// <returns></returns>
        private String _WriteParamJsonInfoToFile(String _strJsonParam)
        {
            String strParamPath = SinglePathMgr.GetInstance().GetCacheIntegrationPath_App();
            if (!Directory.Exists(strParamPath))
            {
                Directory.CreateDirectory(strParamPath);
            }

            // Names carry the time to the second plus a counter, as
            // IntegParam{yyyyMMddHHmmss}_1.json, then _2 and so on while the name exists. Traced
            // through the loop, suffixes _1 to _101 are tried before it throws.
            String strFileName = "IntegParam" + DateTime.Now.ToString("yyyyMMddHHmmss");
            Int32 index = 1;
            String strFilePath = Path.Combine(strParamPath, strFileName + "_" + index.ToString() + ".json");
            while (File.Exists(strFilePath))
            {
                if (index > 100)
                {
                    throw new Exception(String.Format("无法创建集成临时数据文件，已尝试100次不同文件名,建议手工删除Jridge缓存目录再试!"));
                }

                index++;
                strFilePath = Path.Combine(strParamPath, strFileName + "_" + index.ToString() + ".json");
            }

            // CreateNew claims the free name just found; the UTF-8 file's path becomes the
            // executable's only argument.
            FileStream fs = new FileStream(strFilePath, FileMode.CreateNew, FileAccess.ReadWrite);
            StreamWriter swriter = new StreamWriter(fs, Encoding.UTF8);
            swriter.WriteLine(_strJsonParam);
            swriter.Close();
            return strFilePath;
        }

        /// <summary>
        /// 解释返回值，返回错误异常或返回具体信息
        /// </summary>
        private Object _ParseReturnMsg(String _strJson)
        {
            Dictionary<String, Object> dicReturn = null;
            try
            {
                // The reply must be a JSON object; any parse failure is rethrown with the raw text
                // attached.
                dicReturn = JsonConvert.DeserializeObject<Dictionary<String, Object>>(_strJson);
            }
            catch (Exception ex)
            {
                throw new ITMException(emErrorCodeLevel.Base_JsonErr, String.Format("继承返回的Json异常：{0}\r\n详细:{1}", _strJson,ex.Message));
            }

            // A negative resFlag means failure, with the reason in errMsg; otherwise the same
            // errMsg key holds the payload. Example: {"resFlag":-1,"errMsg":"x"} throws, while
            // {"resFlag":1,"errMsg":"[]"} returns "[]".
            if (Convert.ToInt32(dicReturn["resFlag"]) < 0)
            {
                String strErrMsg = Convert.ToString(dicReturn["errMsg"]);
                throw new Exception("集成返回失败。原因：" + strErrMsg);
            }

            return dicReturn["errMsg"];
        }

        /// <summary>
        /// 组织基础参数
        /// </summary>
        /// <param name="_strPathFile">文件路径</param>
        /// <param name="_strIntegType">集成类型</param>
        /// <param name="_b64Bit">是否64位</param>
        /// <param name="_dicBaseParam">组织的基础参数</param>
        /// <returns>没有匹配的集成配置，返回false</returns>
        private Boolean _GeneralBaseParam(String _strPathFile, String _strIntegType, out Boolean _b64Bit, out Dictionary<String, Object> _dicBaseParam)
        {
            _dicBaseParam = new Dictionary<string, object>();
            _b64Bit = false;
            // The config is chosen by integration type and path, and the lookup also sets the
            // 64-bit flag.
            BritezaObject britezaCfgObj = SingleFileIntegrationCfg.GetInstance().GetIntegrationCfg(_strIntegType, _strPathFile, out _b64Bit);
            if (britezaCfgObj == null) { return false; }
            // Callers add further keys after these four, so they must avoid these names, since
            // Dictionary.Add throws on duplicates.
            _dicBaseParam.Add("integrationType", _strIntegType);
            _dicBaseParam.Add("assemblyName", britezaCfgObj.GetPropVal("assemblyName"));
            _dicBaseParam.Add("assemblyClass", britezaCfgObj.GetPropVal("assemblyClass"));
            _dicBaseParam.Add("assemblyMethod", britezaCfgObj.GetPropVal("assemblyMethod"));
            return true;
        }

        #endregion
    }
}
