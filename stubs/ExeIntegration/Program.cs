// Stand-in for Briteza.Pdm.ExeIntegration.exe, the external program that drives the CAD systems
// and can't be had here. It takes the parameter file that EngineIntegrationHelper writes, does the
// integrationType asked on plain-text drawings (format in the README) and prints
// {"resFlag":…,"errMsg":…}: 0 with the result, or -1 with the reason. The assembly named in the
// parameters is not loaded: this program does the work itself.
using Briteza.Base.Object;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Briteza.Pdm.ExeIntegration
{
    public static class Program
    {
        public static void Main(String[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            Int32 nResFlag = 0;
            Object objRes;
            try
            {
                // Each value is itself a JSON string, so the inner ones are parsed a second time.
                Dictionary<String, String> dicParam = JsonConvert.DeserializeObject<Dictionary<String, String>>(File.ReadAllText(args[0]));
                switch (dicParam["integrationType"])
                {
                    case "Extract":
                        objRes = JsonConvert.SerializeObject(Extract(Parse<List<String>>(dicParam, "lstPathFile"), Parse<List<BritezaObject>>(dicParam, "extractCfg")));
                        break;
                    case "Write":
                        Write(Parse<Dictionary<String, List<BritezaGraphNode>>>(dicParam, "fileWriteInfo"), Parse<List<BritezaObject>>(dicParam, "writeCfg"));
                        objRes = "";
                        break;
                    case "Signature":
                        // The configuration folder is the sibling of the parameter file's folder.
                        String strCfgPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(args[0]))), "CommCfg");
                        Signature(Parse<Dictionary<String, List<BritezaObject>>>(dicParam, "fileSignatureInfo"), strCfgPath);
                        objRes = "";
                        break;
                    default:
                        throw new Exception("不支持的集成类型:" + dicParam["integrationType"]);
                }
            }
            catch (Exception ex)
            {
                nResFlag = -1;
                objRes = ex.Message;
            }
            Console.WriteLine(JsonConvert.SerializeObject(new Dictionary<String, Object> { { "resFlag", nResFlag }, { "errMsg", objRes } }));
        }

        private static T Parse<T>(Dictionary<String, String> _dicParam, String _strKey)
        {
            return JsonConvert.DeserializeObject<T>(_dicParam[_strKey]);
        }

        /// <summary>
        /// The object a rule's value belongs to: the quantity is the relation's, all else the entity's.
        /// </summary>
        private static BritezaObject Target(BritezaGraphNode _node, BritezaObject _rule)
        {
            return _rule.GetPropVal("matchprop").Equals("AssemblyQuantity", StringComparison.OrdinalIgnoreCase) ? _node.relation : _node.entity;
        }

        /// <summary>
        /// The rules of one place in the drawing: "0" the title block, "1" the detail table.
        /// </summary>
        private static IEnumerable<BritezaObject> At(IList<BritezaObject> _lstRule, String _strLocType)
        {
            return _lstRule.Where(rule => rule.GetPropVal("LocationType") == _strLocType);
        }

        /// <summary>
        /// The label and the node's value of each rule whose property the node defines.
        /// </summary>
        private static IEnumerable<(String, String)> Values(BritezaGraphNode _node, IEnumerable<BritezaObject> _lstRule)
        {
            return _lstRule.Where(rule => Target(_node, rule)?.IsPropDefine(rule.GetPropVal("matchprop")) == true)
                .Select(rule => (rule.GetPropVal("label"), Target(_node, rule).GetPropVal(rule.GetPropVal("matchprop"))));
        }

        private static BritezaGraphNode NewNode()
        {
            return new BritezaGraphNode { entity = new BritezaObject(), relation = new BritezaLink() };
        }

        private static IList<BritezaGraphNode> Extract(IList<String> _lstPathFile, IList<BritezaObject> _lstRule)
        {
            List<BritezaGraphNode> lstNode = new List<BritezaGraphNode>();
            foreach (String strPathFile in _lstPathFile)
            {
                TextDrawing drawing = TextDrawing.Load(strPathFile);
                BritezaGraphNode node = NewNode();
                node.entity.SetPropVal("name", Path.GetFileName(strPathFile));
                node.entity.SetPropVal("fullpath", strPathFile);
                node.entity.SetPropVal("*fullpath*", strPathFile);
                foreach (BritezaObject rule in At(_lstRule, "0"))
                {
                    String strVal;
                    if (drawing.Title.TryGetValue(rule.GetPropVal("label"), out strVal))
                    {
                        Target(node, rule).SetPropVal(rule.GetPropVal("matchprop"), strVal);
                    }
                }
                for (Int32 i = 0; i < drawing.Rows.Count; i++)
                {
                    BritezaGraphNode child = NewNode();
                    foreach (BritezaObject rule in At(_lstRule, "1"))
                    {
                        Int32 nCol = drawing.Header.IndexOf(rule.GetPropVal("label"));
                        if (nCol >= 0 && nCol < drawing.Rows[i].Count)
                        {
                            Target(child, rule).SetPropVal(rule.GetPropVal("matchprop"), drawing.Rows[i][nCol]);
                        }
                    }
                    node.AddChildNode(child);
                }
                lstNode.Add(node);
            }
            return lstNode;
        }

        /// <summary>
        /// Writes each node's values into the title block and its children's into the detail rows
        /// in order, each by the label its rule names.
        /// </summary>
        private static void Write(Dictionary<String, List<BritezaGraphNode>> _dicFileWriteInfo, IList<BritezaObject> _lstRule)
        {
            foreach (KeyValuePair<String, List<BritezaGraphNode>> kvp in _dicFileWriteInfo)
            {
                TextDrawing drawing = TextDrawing.Load(kvp.Key);
                foreach (BritezaGraphNode node in kvp.Value)
                {
                    foreach ((String strLabel, String strVal) in Values(node, At(_lstRule, "0")))
                    {
                        drawing.Title[strLabel] = strVal;
                    }
                    for (Int32 i = 0; i < Math.Min(node.children.Count, drawing.Rows.Count); i++)
                    {
                        foreach ((String strLabel, String strVal) in Values(node.children[i], At(_lstRule, "1")))
                        {
                            drawing.SetCell(i, strLabel, strVal);
                        }
                    }
                }
                drawing.Save(kvp.Key);
            }
        }

        /// <summary>
        /// Adds each signature object to the drawing's signature section. A .pdf is placed by its
        /// page size (图幅), looked up in PdfPageSize.json of the configuration folder.
        /// </summary>
        private static void Signature(Dictionary<String, List<BritezaObject>> _dicFileSignatureInfo, String _strCfgPath)
        {
            foreach (KeyValuePair<String, List<BritezaObject>> kvp in _dicFileSignatureInfo)
            {
                TextDrawing drawing = TextDrawing.Load(kvp.Key);
                String strPlace = "";
                if (kvp.Key.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    String strSizePath = Path.Combine(_strCfgPath, "PdfPageSize.json");
                    if (!File.Exists(strSizePath))
                    {
                        throw new Exception("PDF图幅表不存在:" + strSizePath);
                    }
                    String strPage;
                    drawing.Title.TryGetValue("图幅", out strPage);
                    BritezaObject objSize = JsonConvert.DeserializeObject<List<BritezaObject>>(File.ReadAllText(strSizePath))
                        .FirstOrDefault(obj => obj.GetPropVal("name").Equals(strPage, StringComparison.OrdinalIgnoreCase));
                    if (objSize == null)
                    {
                        throw new Exception(String.Format("PDF图幅表中没有图幅[{0}]:{1}", strPage, kvp.Key));
                    }
                    strPlace = String.Format(" @{0}x{1}", objSize.GetPropVal("width"), objSize.GetPropVal("height"));
                }
                foreach (BritezaObject objSign in kvp.Value)
                {
                    drawing.Signs.Add(String.Join(";", objSign.properties.Select(p => p.Key + "=" + p.Value)) + strPlace);
                }
                drawing.Save(kvp.Key);
            }
        }
    }

    /// <summary>
    /// A plain-text drawing: "[标题栏]" with label=value lines, "[明细表]" with a header line of
    /// labels and one line a row, cells split by '|', and "[签名]" with one line a signature.
    /// Blank lines and lines starting with '#' are skipped, and not kept on save.
    /// </summary>
    internal class TextDrawing
    {
        public OrderedDictionary<String, String> Title { get; } = new OrderedDictionary<String, String>();
        public List<String> Header { get; } = new List<String>();
        public List<List<String>> Rows { get; } = new List<List<String>>();
        public List<String> Signs { get; } = new List<String>();

        public static TextDrawing Load(String _strPathFile)
        {
            TextDrawing drawing = new TextDrawing();
            String strSection = "";
            foreach (String strLine in File.ReadAllLines(_strPathFile).Select(line => line.Trim()))
            {
                if (strLine.Length == 0 || strLine.StartsWith("#"))
                {
                    continue;
                }
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    strSection = strLine;
                    continue;
                }
                Int32 nEqual = strLine.IndexOf('=');
                List<String> lstCell = strLine.Split('|').Select(cell => cell.Trim()).ToList();
                if (strSection == "[标题栏]" && nEqual > 0)
                {
                    drawing.Title[strLine.Substring(0, nEqual).Trim()] = strLine.Substring(nEqual + 1).Trim();
                }
                else if (strSection == "[明细表]" && drawing.Header.Count == 0)
                {
                    drawing.Header.AddRange(lstCell);
                }
                else if (strSection == "[明细表]")
                {
                    drawing.Rows.Add(lstCell);
                }
                else if (strSection == "[签名]")
                {
                    drawing.Signs.Add(strLine);
                }
                else
                {
                    throw new Exception(String.Format("不是文本图纸的行:{0}\r\n文件:{1}", strLine, _strPathFile));
                }
            }
            return drawing;
        }

        /// <summary>
        /// Sets a row's cell of the column with the label, adding the column when there is none.
        /// </summary>
        public void SetCell(Int32 _nRow, String _strLabel, String _strVal)
        {
            if (!this.Header.Contains(_strLabel))
            {
                this.Header.Add(_strLabel);
            }
            List<String> lstRow = this.Rows[_nRow];
            while (lstRow.Count < this.Header.Count)
            {
                lstRow.Add("");
            }
            lstRow[this.Header.IndexOf(_strLabel)] = _strVal;
        }

        public void Save(String _strPathFile)
        {
            List<String> lstLine = new List<String> { "[标题栏]" };
            lstLine.AddRange(this.Title.Select(kvp => kvp.Key + "=" + kvp.Value));
            lstLine.Add("[明细表]");
            lstLine.AddRange(new[] { this.Header }.Concat(this.Rows).Where(row => row.Count > 0).Select(row => String.Join("|", row)));
            lstLine.Add("[签名]");
            lstLine.AddRange(this.Signs);
            File.WriteAllLines(_strPathFile, lstLine);
        }
    }
}
