/*
 * Builds a bill-of-materials graph from nodes extracted from drawings, in part, document and 3D
 * variants. The part and document entry points tag the nodes and then run
 * _GeneralBomFromExtractInfo, which works in a fixed order: compute a match key per node, merge
 * duplicate detail rows within a drawing, and split nodes with a key from those without. It then
 * folds top-level nodes that share a key into the first, and links each detail row to the drawing
 * whose key equals its own. Linking hangs the drawing's children under the row and copies the
 * drawing's properties onto it, so matched drawings stop being roots. Steps pass state only
 * through the node lists and marker properties on the entities. The 3D variant instead picks roots
 * by file path and types nodes from flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Base.DataHandler;
using Briteza.Pdm.Configuration;
using System.IO;

namespace Briteza.Pdm.EngineIntegration
{
public static class BomIntegration
{
    /// <summary>
    /// Marker property keys shared by the steps below. m_str匹配属性 and m_str匹配值 hold the joined match
    /// property names and values. m_str被匹配 flags a drawing that some row was linked to. m_str传入
    /// flags a top-level node passed in by the caller.
    /// </summary>
    static string m_str匹配值="*matchVaule*";
    static string m_str匹配属性="*matchProp*";
    static string m_str合并属性="*megerProp*";//合并属性
    static string m_str被匹配 = "*matched*";
    static string m_str传入 = "*input*";//传入值

    /// <summary>
    /// Computes a node's match key and then recurses into its children. Before that, the config
    /// singletons assign a part source type and, for documents, a document category to the entity.
    /// </summary>
    public static void _HandleObjectMatchAndProp(BritezaGraphNode _node, bool _bPdmDoc)
    {
        SinglePartSourceTypeCfg.GetInstance().MatchPartSourceType(_node.entity);
        if (_bPdmDoc)
        {
            SingleDocCategoryCfg.GetInstance().MatchDocCategory(_node.entity);
        }
        bool bLimitType = false;
        // bLimitType from the config relaxes the loop below: when it is true, missing or blank
        // properties no longer stop the key from being written.
        IList<string> lstMatchProp = SinglePartMatchRuleCfg.GetInstance().GetPartMatchProps(_node.entity, ref bLimitType);
        if (lstMatchProp == null || lstMatchProp.Count==0)
        {
            // Returning here also skips the children, so a node without match properties leaves
            // its subtree untouched by this call.
            return;
        }

        // A non-empty *3DMatchVaule* replaces the configured properties as the key; either way the
        // method returns without visiting children.
        if (_node.entity.IsPropDefine("*3DMatchVaule*"))
        {
            var val = _node.entity.GetPropVal("*3DMatchVaule*");
            if (!string.IsNullOrEmpty(val))
            {
                _node.entity.SetPropVal(m_str匹配属性, "*3DMatchVaule*");
                _node.entity.SetPropVal(m_str匹配值, val);
            }
            return;
        }

        string strMatchProp="";string strMatchVaule ="";
        bool bMatch = true;
        // Names and values each get a trailing semicolon. For example, properties code and name
        // with values A1 and Bolt give m_str匹配属性 "code;name;" and m_str匹配值 "A1;Bolt;".
        foreach(var strProp in lstMatchProp)
	    {
            // Without the relaxed rule, one undefined or blank property cancels the whole key, so
            // the node later counts as one that needs no matching.
            if (!bLimitType && !_node.entity.IsPropDefine(strProp))
	        {
		        bMatch = false;
                break;
            }
            var strVaule = _node.entity.GetPropVal(strProp);
            if (!bLimitType && string.IsNullOrWhiteSpace(strVaule))
	        {
		        bMatch = false;
                break;
            }
            strMatchProp += (strProp +";");
            strMatchVaule += (strVaule +";");
	    }
        if (bMatch || bLimitType)
        {
            _node.entity.SetPropVal(m_str匹配属性, strMatchProp);
            _node.entity.SetPropVal(m_str匹配值, strMatchVaule);
        }

        foreach (var nodeChild in _node.children)
        {
            _HandleObjectMatchAndProp(nodeChild, _bPdmDoc);
        }
    }

    /// <summary>
    /// Numbers the top-level nodes 1, 2, 3 in input order, marks them with m_str传入 so later pruning
    /// can tell them apart, and computes their match keys. Direct children are visited again here
    /// because the recursive call returns before its children when a node has no match properties
    /// or has a 3D value.
    /// </summary>
    static void _HandleExtractInfoSetPropAndMatch(IList<BritezaGraphNode> _lstNodeInfo, bool _bPdmDoc)
    {
        long nId = 0;
        foreach (var nodeInfo in _lstNodeInfo)
        {
            nId++;
            nodeInfo.entity.SetPropVal(m_str传入, "1");//判断是否是传入值还是生成值
            nodeInfo.nodeId = nId;
            _HandleObjectMatchAndProp(nodeInfo, _bPdmDoc);
            foreach (var child in nodeInfo.children)
            {
                _HandleObjectMatchAndProp(child, _bPdmDoc);
            }
        }
    }

    //判断那些节点不需要匹配那些节点需要匹配
    static void _HandleExtractInfoIsNeedMatch(IList<BritezaGraphNode> _lstNodeInfo,
    out IList<BritezaGraphNode> _lstNodeNoNeedMatch,out IList<BritezaGraphNode> _lstNodeNeedMatch)
    {
        // Splits nodes by whether a match key was written; both lists keep the input order.
        _lstNodeNoNeedMatch = new List<BritezaGraphNode>();
        _lstNodeNeedMatch = new List<BritezaGraphNode>();
        foreach (var node in _lstNodeInfo)
        {
            if (!node.entity.IsPropDefine(m_str匹配属性))
            {
                _lstNodeNoNeedMatch.Add(node);
                continue;
            }
            _lstNodeNeedMatch.Add(node);
        }
    }

    /// <summary>
    /// Keeps the first node for each match value, compared in lower case, and folds later ones into
    /// it. Their children are appended to the first node's children, and the nodes themselves go to
    /// _lstNodeNotInBomSame. For values A;, a; and b; on nodes X, Y and Z, the kept list is X and
    /// Z, Y is set aside with its children moved under X, and the dictionary maps a; to X and Y.
    /// Every input node must carry m_str匹配值, since ToLower is called on it.
    /// </summary>
    static void _HandleExtractInfoNeedMatchWithOutSame(IList<BritezaGraphNode> _lstNodeNeedMatch,
        out IList<BritezaGraphNode> _lstNodeNeedMatchWithOutSame,
        out Dictionary<string, IList<BritezaGraphNode>> _dicMatchVauleSameNodeInfo,
        out IList<BritezaGraphNode> _lstNodeNotInBomSame)
    {
        _lstNodeNeedMatchWithOutSame = new List<BritezaGraphNode>();
        _dicMatchVauleSameNodeInfo=new Dictionary<string,IList<BritezaGraphNode>>();
        _lstNodeNotInBomSame = new List<BritezaGraphNode>();
        Dictionary<string, IList<BritezaGraphNode>> dicMatch = new Dictionary<string, IList<BritezaGraphNode>>();
        //首先计算那些节点有重复值
        foreach (var node in _lstNodeNeedMatch)
        {
            string strMatchVaule = node.entity.GetPropVal(m_str匹配值).ToLower();
            if (dicMatch.ContainsKey(strMatchVaule))
            {
                dicMatch[strMatchVaule].Add(node);
                //重复不在BOM显示
                _lstNodeNotInBomSame.Add(node);
                dicMatch[strMatchVaule][0].children.AddRange(node.children);
                continue;
            }

            _lstNodeNeedMatchWithOutSame.Add(node);
            var lstNodeSame = new List<BritezaGraphNode>();
            dicMatch.Add(strMatchVaule, lstNodeSame);
            lstNodeSame.Add(node);
        }

        //找到值相同的节点信息
        foreach (var kvPair in dicMatch)
        {
            // Only values seen more than once are reported, and the first node of each list is the
            // one that was kept.
            if (kvPair.Value.Count > 1)
            {
                _dicMatchVauleSameNodeInfo.Add(kvPair.Key, kvPair.Value);
            }
        }
    }

    /// <summary>
    /// Adds the source relation's AssemblyQuantity to the destination's, e.g. 2 and 3 give 5. A
    /// value that fails to parse counts as 0, and the source is left unchanged.
    /// </summary>
    static void _GraphNodeMegerProp(BritezaGraphNode _nodeSrc, BritezaGraphNode _nodeDes)
    {
        double dQuantitySrc=0,dQuantityDes=0;
        double.TryParse(_nodeSrc.relation.GetPropVal("AssemblyQuantity"), out dQuantitySrc);
        double.TryParse(_nodeDes.relation.GetPropVal("AssemblyQuantity"), out dQuantityDes);
        _nodeDes.relation.SetPropVal("AssemblyQuantity", (dQuantitySrc+dQuantityDes).ToString());
    }

    //找到子节点中有重复的节点
    static void _HandleExtractInfoMegerSameChild(IList<BritezaGraphNode> _lstNodeNeedMatchWithOutSame, out string _strSameDetailInfo)
    {
        // Within each node's children, rows whose match values agree, ignoring case, are merged by
        // quantity into the first such row and then dropped. Each merge adds a line to
        // _strSameDetailInfo.
        _strSameDetailInfo = "";
        foreach (var node in _lstNodeNeedMatchWithOutSame)
        {
            if(node.children == null || node.children.Count ==0)
            {
                continue;
            }

            IList<BritezaGraphNode> lstRemoveNode = new List<BritezaGraphNode>();
            Dictionary<string, BritezaGraphNode> dicMatch = new Dictionary<string, BritezaGraphNode>();

            int n = 0;

            foreach(var graphChild in node.children)
            {
                n++;
                // Every child is numbered from 1, including rows without a key, so the reported
                // row numbers follow the detail table order.
                graphChild.entity.SetPropVal("*IndexDetail", n.ToString());//只用于重复显示 而显示

                // Rows without a key are never merged.
                if (!graphChild.entity.IsPropDefine(m_str匹配属性))
                {
                    continue;
                }
                string strMatchValue = graphChild.entity.GetPropVal(m_str匹配值).ToLower();
                if (dicMatch.ContainsKey(strMatchValue))//重复值节点下所有的子部件会被清除
                {

                    BritezaGraphNode graphChildInDic = dicMatch[strMatchValue];
                    _GraphNodeMegerProp(graphChild,graphChildInDic);
                    // For rows 2 and 5 with the same value, row 5's quantity is added to row 2 and
                    // row 5 is queued for removal. The message names the drawing file, both row
                    // numbers and the compared value.
                    lstRemoveNode.Add(graphChild);//移除树型，避免错误数据入库

		            _strSameDetailInfo += "图纸["+ Path.GetFileName(node.entity.GetPropVal("*fullpath*")) +"]明细表第";
		            _strSameDetailInfo += dicMatch[strMatchValue].entity.GetPropVal("*IndexDetail")+"行与第"+ graphChild.entity.GetPropVal("*IndexDetail")+"行重复.(检测值:"+ strMatchValue +"),已合并数量\r\n";

                    continue;
                }
                dicMatch.Add(strMatchValue, graphChild);
            }
            // Removal waits until the loop ends, because removing from the list while enumerating
            // it would throw.
            foreach (var nodeRemove in lstRemoveNode)
            {
                node.children.Remove(nodeRemove);
            }
        }
    }

    /// <summary>
    /// Links detail rows to drawings. A child row whose match value equals a drawing's, ignoring
    /// case, receives that drawing's children and properties, and the drawing is marked with
    /// m_str被匹配. Only drawings that were never matched become roots. For a drawing A with a row
    /// valued p1; and a drawing P1 valued p1;, the children of P1 end up under that row and A is
    /// the only root.
    /// </summary>
    static BritezaGraph _HandleExtractInfoToGraph(IList<BritezaGraphNode> _lstNodeNeedMatchWithOutSame)
    {
        BritezaGraph retGraph = new BritezaGraph();

        IList<BritezaGraphNode> lstMatchNode = new List<BritezaGraphNode>();
        //child:给child和relation赋值,并通过relation设置parent.
        IList<BritezaGraphNode> lstMatchChild = new List<BritezaGraphNode>();
        foreach (var node in _lstNodeNeedMatchWithOutSame)
        {
            node.RecurseSetParent();
            lstMatchNode.Add(node);
            foreach (var nodeChild in node.children)
            {
                // Only direct children of each drawing are candidates for matching.
                lstMatchChild.Add(nodeChild);
            }
        }

        //建立图
        foreach (var nodeChild in lstMatchChild)
        {
            // 1.节点判断其是否匹配,2.节点判断匹配属性是否有值,3匹配节点判断匹配属性是否有值
            if (nodeChild.entity.IsPropDefine(m_str匹配属性))
            {
                string strMatchVauleSrc = nodeChild.entity.GetPropVal(m_str匹配值);//Src
                foreach (var nodeMatch in lstMatchNode)
                {
                    string strMatchVauleDes = nodeMatch.entity.GetPropVal(m_str匹配值);//DesVaule
                    if (string.Equals(strMatchVauleSrc, strMatchVauleDes, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The row's path up to the root is checked before attaching. If any
                        // ancestor has the same match value as a child about to be attached, the
                        // nesting would repeat itself, so an exception is thrown.
                        var parentPathList = nodeChild.GetThisToRootPath();
                        nodeMatch.entity.SetPropVal(m_str被匹配, "1");//被匹配标识
                        foreach (var nodeMatchChild in nodeMatch.children)
                        {
                            //不允许出现循环递归的情况
                            foreach (var n in parentPathList)
                            {
                                if (n.entity.GetPropVal(m_str匹配值).Equals(nodeMatchChild.entity.GetPropVal(m_str匹配值), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    throw new Exception(string.Format("图纸提取产生循环递归!请检查图纸!重复的值:父:" + nodeMatch.entity.GetPropVal(m_str匹配值) + ",属性:" + nodeMatch.entity.GetPropVal(m_str匹配属性) + "\n子：" + nodeMatchChild.entity.GetPropVal(m_str匹配值) + ",属性:" + nodeMatchChild.entity.GetPropVal(m_str匹配属性)));
                                }
                            }

                            nodeChild.AddChildNode(nodeMatchChild);
                        }
                        
                        //将匹配中的属性在BOM节点中进行赋值
                        //赋值的时候过滤下名称相同的对象_2013.05.09
                        //同一个单元格的内容取属性不一样。取对象时两值都出来，导致有bug。改成只取属性部分，其它单元格不一样就不管。2013.05.14
                        var lstObj = SingleFileExtractCfg.GetInstance().GetExtractCfg(nodeMatch.entity.GetPropVal("fullpath"), "");
                        
                        if (lstObj != null && lstObj.Count > 0)
                        {
                            IList<string> lstMatch = new List<string>();
                            lstObj.GroupBy(objCfg => objCfg.GetPropVal("matchclass").ToLower()).ToList().ForEach(grpClass =>
                            {
                                grpClass.GroupBy(objCfg => objCfg.GetPropVal("matchprop").ToLower()).ToList().ForEach(grpProp =>
                                {
                                    if (grpProp.Count() > 1)
                                    {
                                        if (grpProp.Any(objCfg => objCfg.GetPropVal("LocationType") == "1"))
                                        {
                                            if (grpProp.Any(objCfg => objCfg.GetPropVal("LocationType") == "0"))
                                            {
                                                if (!lstMatch.Contains(grpProp.Key))
                                                {
                                                    lstMatch.Add(grpProp.Key);
                                                }
                                            }
                                        }
                                    }
                                });
                            });


                            foreach (var prop in nodeMatch.entity.properties)
                            {
                                if (!lstMatch.Contains(prop.Key.ToLower()) || prop.Key.Equals("name", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nodeChild.entity.SetPropVal(prop.Key, prop.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        //找到匹配图节点(回溯数)作为根节点
        foreach (var node in lstMatchNode)
        {
            // A drawing that any row matched is now nested under that row, so it is left out of
            // the roots.
            if (!node.entity.IsPropDefine(m_str被匹配))
            {
                retGraph.roots.Add(node);
            }
        }

        return retGraph;
    }

    /// <summary>
    /// Runs the BOM steps in the order each one needs: keys first, then merging within drawings,
    /// splitting, folding top-level duplicates and, finally, linking. Nodes without a key skip
    /// linking and are appended as roots unchanged.
    /// </summary>
    static void _GeneralBomFromExtractInfo(IList<BritezaGraphNode> _lstNodeInfo, 
        out BritezaGraph _graphBOMWithOutSame,
        out Dictionary<string, IList<BritezaGraphNode>> _dicMatchVauleSameNodeInfo,
        out IList<BritezaGraphNode> _lstNodeNotInBomSame,
        out string _strSameDetailInfo,
        bool _bPdmDoc=false)
    {
        _HandleExtractInfoSetPropAndMatch(_lstNodeInfo, _bPdmDoc);

        // This pass produces the reported duplicates; a second pass below runs on the folded nodes
        // and its report is discarded.
        _HandleExtractInfoMegerSameChild(_lstNodeInfo, out _strSameDetailInfo);

        IList<BritezaGraphNode> lstNodeNoNeedMatch;
        IList<BritezaGraphNode> lstNodeNeedMatch;
        _HandleExtractInfoIsNeedMatch(_lstNodeInfo, out lstNodeNoNeedMatch, out lstNodeNeedMatch);

        IList<BritezaGraphNode> lstNodeNeedMatchWithOutSame;
        _HandleExtractInfoNeedMatchWithOutSame(lstNodeNeedMatch, out lstNodeNeedMatchWithOutSame,out _dicMatchVauleSameNodeInfo,out _lstNodeNotInBomSame);

        // Folding appended the children of duplicate top-level nodes to the kept node, which can
        // create new duplicate rows, so the merge runs again on the kept nodes.
        if (_dicMatchVauleSameNodeInfo.Count > 0)
        {
            //判断是否有子节点如果有子节点找到重复项并记录下来
            string strSameDetailInfo;
            _HandleExtractInfoMegerSameChild(lstNodeNeedMatchWithOutSame, out strSameDetailInfo);

            foreach (var item in _dicMatchVauleSameNodeInfo)
            {
                if (item.Value.Count > 1)
                {
                    int n = item.Value.Count;
                    for (int i = 1; i < n; i++)
                    {
                        // The kept node records each folded node's first document ID, type and key
                        // under suffixes 2 to n. For example, three nodes sharing a value give
                        // *docID*2, *docID*3 and *docCount* 3.
                        item.Value[0].entity.SetPropVal("*docID*" + (i + 1), item.Value[i].entity.GetPropVal("*docID*1"));
                        item.Value[0].entity.SetPropVal("*docType*" + (i + 1), item.Value[i].entity.GetPropVal("*docType*1"));
                        item.Value[0].entity.SetPropVal("*docKey*" + (i + 1), item.Value[i].entity.GetPropVal("*docKey*1"));
                    }
                    item.Value[0].entity.SetPropVal("*docCount*", n.ToString());
                }
            }
        }


        _graphBOMWithOutSame = _HandleExtractInfoToGraph(lstNodeNeedMatchWithOutSame);


        foreach (var node in lstNodeNoNeedMatch)
        {
            _graphBOMWithOutSame.roots.Add(node);
        }
    }

    
    /// <summary>
    /// Sets the entity type and the relation type on a node and its whole subtree; every node
    /// visited must have a relation.
    /// </summary>
    static void _RecursionSetClassType(BritezaGraphNode _nodeWithChild, string _strObjClassType, string _strLinkClassType)
    {
        _nodeWithChild.entity.type = _strObjClassType;
        _nodeWithChild.relation.lType = _strLinkClassType;

        foreach (var childNode in _nodeWithChild.children)
        {
            _RecursionSetClassType(childNode, _strObjClassType, _strLinkClassType);
        }
    }

    /// <summary>
    /// Removes, level by level, each child without the m_str传入 marker, so only nodes that carry it
    /// stay in the tree. _nLevel tracks the current depth and is restored after each child. A depth
    /// above 56 is treated as a cyclic structure and raises an error instead of recursing without
    /// end.
    /// </summary>
    static void _RecursionRemoveNoDrawingNode(BritezaGraphNode _nodeParent,ref int _nLevel)
    {
        if(_nLevel > 56)
        {
            throw new ITMException(emErrorCodeLevel.emErrorCodeLevel_Error, string.Format("[{0}]的结构形成嵌套循环！",_nodeParent.entity.GetPropVal("name")));
        }
        IList<BritezaGraphNode> lstRemove = new List<BritezaGraphNode>();
        foreach (var childNode in _nodeParent.children)
        {
            if (!childNode.entity.IsPropDefine(m_str传入))
            {
                lstRemove.Add(childNode);
            }
        }
        // Removal is deferred until enumeration of the children has ended.
        foreach (var nodeRemove in lstRemove)
        {
            _nodeParent.children.Remove(nodeRemove);
        }

        foreach (var childNode in _nodeParent.children)
        {
            _nLevel++;
            _RecursionRemoveNoDrawingNode(childNode,ref _nLevel);
            _nLevel--;
        }
    }

    /// <summary>
    /// Builds a part BOM. First, every entity and relation gets a unique id from one shared
    /// counter; for example, a node with a relation gets 1 and 2, and the next node gets 3. All are
    /// typed as parts and part links. Duplicate top-level nodes are dropped from the result, and
    /// their document references are kept on the node that remains.
    /// </summary>
    public static BritezaGraph GeneralPartBomFromExtractInfo(
        IList<BritezaGraphNode> _lstNodeDrawingInfo,
        out Dictionary<string, IList<BritezaGraphNode>> _dicMatchVauleSameNodeInfo, 
        out string _strSameDetailInfo)
    {
        int nId = 0;
        foreach (var nodeDrawing in _lstNodeDrawingInfo)
        {
            foreach (var node in nodeDrawing.GetAllNodes())
            {
                nId++;
                node.entity.id = nId;
                node.entity.type = "PlmPart"; 
                if(node.relation != null)
                {
                    nId++;
                    node.relation.lId = nId;                    
                    node.relation.lType = "PdmPartPartLink";
                }
            }
        }

        BritezaGraph graphBOMWithOutSame;
        IList<BritezaGraphNode> lstNodeNotInBomSame;
        // Part BOMs skip document category matching.
        _GeneralBomFromExtractInfo(_lstNodeDrawingInfo, out graphBOMWithOutSame, out _dicMatchVauleSameNodeInfo,out lstNodeNotInBomSame,out _strSameDetailInfo, false);
        
        foreach (var node in graphBOMWithOutSame.roots)
        {
            _RecursionSetClassType(node, "PlmPart", "PdmPartPartLink");
        }

        // The ids serve only the build; every entity and relation id is reset to 0 before
        // returning.
        foreach (var node in graphBOMWithOutSame.GetAllNodes())
        {
            node.entity.id = 0;
            if (node.relation != null)
            {
                node.relation.lId =0;
            }
        }
        return graphBOMWithOutSame;
    }
    
    
    /// <summary>
    /// Builds a document BOM with document category matching. Unlike the part BOM, duplicate
    /// top-level nodes are added back as roots.
    /// </summary>
    public static BritezaGraph GeneralDocBomFromExtractInfo(
        IList<BritezaGraphNode> _lstNodeInfo)
    {
        BritezaGraph graphBOMWithOutSame;
        Dictionary<string, IList<BritezaGraphNode>> dicMatchVauleSameNodeInfo;
        IList<BritezaGraphNode> lstNodeNotInBomSame;
        string strSameDetailInfo;
        _GeneralBomFromExtractInfo(_lstNodeInfo, out graphBOMWithOutSame, out dicMatchVauleSameNodeInfo, out lstNodeNotInBomSame, out strSameDetailInfo, true);

        foreach (var node in lstNodeNotInBomSame)
        {
            graphBOMWithOutSame.roots.Add(node);
        }

        var lstNodeRemove = new List<BritezaGraphNode>();
        // Roots without m_str传入 are collected here and removed after the loop. Every root's
        // subtree is also pruned of nodes lacking that marker.
        foreach (var node in graphBOMWithOutSame.roots)
        {
            if (!node.entity.IsPropDefine(m_str传入))
            {
                lstNodeRemove.Add(node);
            }
            int nLevel = 0;
            _RecursionRemoveNoDrawingNode(node, ref nLevel);
        }

        foreach (var removeRoot in lstNodeRemove)
        {
            graphBOMWithOutSame.roots.Remove(removeRoot);
        }

        foreach (var node in graphBOMWithOutSame.roots)
        {
            _RecursionSetClassType(node, "PdmDocumentRev", "PdmDocumentRevHierarchy");
        }

        return graphBOMWithOutSame;
    }

    /// <summary>
    /// Builds a 3D BOM without match keys. An entry becomes a root only when its file, compared by
    /// normalised full path ignoring case, appears in no other entry's tree. For entries A, whose
    /// tree holds B's file, and B, only A is a root. Each node of the result is then typed by its
    /// *part_3D or *drawing_3D flag, and a node with neither flag raises an exception.
    /// </summary>
    public static BritezaGraph GeneralPartBomFromExtractInfo_3D(
        IList<BritezaGraphNode> _lstNodeDrawingInfo)
    {
        BritezaGraph graphBOMWithOutSame = new BritezaGraph();
        int nCount = _lstNodeDrawingInfo.Count;
        //找到第一层部件节点
        for (int i = 0; i < nCount; i++)
        {
            bool bExistSame = false;
            var curr = _lstNodeDrawingInfo[i];
            for (int j = 0; j < nCount; j++)
            {
                if (j != i)
                {
                    string strSrc = Path.GetFullPath(curr.entity.GetPropVal("fullpath"));
                    string strSrcCompare = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(strSrc), FileHelper.GetFileRealName(strSrc)));

                    foreach (var item in _lstNodeDrawingInfo[j].GetAllNodes())
                    {
                        string strDes = Path.GetFullPath(item.entity.GetPropVal("fullpath"));
                        string strDesCompare = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(strDes), FileHelper.GetFileRealName(strDes)));
                        if (strSrcCompare.Equals(strDesCompare, StringComparison.CurrentCultureIgnoreCase))
                        {
                            bExistSame = true;
                            break;
                        }
                    }
                    if (bExistSame)
                    {
                        break;
                    }
                }
            }

            if (!bExistSame)
            {
                graphBOMWithOutSame.roots.Add(curr);
            }
        }

        foreach (var node in graphBOMWithOutSame.GetAllNodes())
        {
            if (node.entity.GetPropVal("*part_3D").Equals("1"))
            {
                // Parts get their source type matched here, because this path does not go through
                // _HandleObjectMatchAndProp.
                SinglePartSourceTypeCfg.GetInstance().MatchPartSourceType(node.entity);
                node.entity.type = "PlmPart";
                node.relation.lType = "PdmPartPartLink";
            }
            else if (node.entity.GetPropVal("*drawing_3D").Equals("1"))
            {
                node.entity.type = "Pdm3DDocumentRev";
                node.relation.lType = "PdmPart3DDocument";
            }
            else
            {
                throw new Exception("处理的3D数据异常！请联系技术开发人员!");
            }
        }

        return graphBOMWithOutSame;
    }
}
}
