/*
 * Links drawing nodes to 3D model nodes whose match values agree, ignoring case.
 * ConnectDrawAndModel first indexes the models by their "*3DMatchVaule*" property, then looks up
 * each drawing's "*3DMatch2D*" value in that index. On a hit it adds a child node to the drawing,
 * built from the model's entity under a "Pdm3DDocumentRevModelDrawing" link. It then hands the
 * extraction settings for the model file's extension to _ReAttachProp, which copies the configured
 * server-attribute properties onto the drawing.
 */
using System;
using System.Collections.Generic;
using Briteza.Base.Object;
using Briteza.Base.WebServiceMgr;
using Briteza.Pdm.Configuration;
using Briteza.Base.DataHandler;

//绘图模型3D文件关联工具类
namespace Briteza.Pdm.EngineIntegration
{
    public class DrawingModelConnecter
    {     
        /// <summary>
        /// 绘图文档和3D模型自动关联
        /// </summary>
        /// <param name="_lstJnodeModel">3D模型文档列表</param>
        /// <param name="_lstJnodeDraw">绘图文档列表</param>
        public void ConnectDrawAndModel(IList<BritezaGraphNode> _lstJnodeModel, IList<BritezaGraphNode> _lstJnodeDraw)
        {
            // With no models or no drawings there is nothing to pair, so nothing is attached.
            if (_lstJnodeModel.Count == 0 || _lstJnodeDraw.Count == 0)
            {
                return;
            }
            //hash模型文件，以便减少比对次数
            Dictionary<string, BritezaGraphNode> dicModel = new Dictionary<string, BritezaGraphNode>();
            foreach (BritezaGraphNode jnodeModel in _lstJnodeModel)
            {
                if (jnodeModel.entity.IsPropDefine("*3DMatchVaule*"))
                {
                    string strDrawModelMatch = jnodeModel.entity.GetPropVal("*3DMatchVaule*").ToLower();
                    // Keys are lowercased so "A.PRT" and "a.prt" match; when two models share a
                    // key, the later one in the list wins.
                    dicModel[strDrawModelMatch] = jnodeModel;
                }
            }

            //获得模型文件的雷发属性，绘图模型关系要将模型关联上相应的绘图
            WebPersistenceMgr webPersistenceMgr = new WebPersistenceMgr(null);
            //根据文件名称，将图纸和模型进行绑定
            foreach (BritezaGraphNode jnodeDwg in _lstJnodeDraw)
            {
                if (jnodeDwg.entity.IsPropDefine("*3DMatch2D*"))
                {
                    //设计文档通过属性记录关联的三维模型文档，查找图纸关联的三维模型文档，通过属性导航到
                    string strDrawModelMatch = jnodeDwg.entity.GetPropVal("*3DMatch2D*").ToLower();
                    // Drawings without the property or without a matching model are left
                    // unchanged.
                    if (dicModel.ContainsKey(strDrawModelMatch))
                    {
                        BritezaGraphNode jModelCloneNode = new BritezaGraphNode();
                        jModelCloneNode.entity = new BritezaObject(dicModel[strDrawModelMatch].entity);
                        jModelCloneNode.relation = new BritezaLink();
                        jModelCloneNode.relation.lType = "Pdm3DDocumentRevModelDrawing";
                        jnodeDwg.AddChildNode(jModelCloneNode);

                        // The extraction settings follow the linked model's own file extension.
                        string strFullPath = dicModel[strDrawModelMatch].entity.GetPropVal("*fullpath*");
                        IList<BritezaObject> listModelAttach = new List<BritezaObject>();
                        // With an empty or whitespace path the list stays empty, so _ReAttachProp
                        // copies nothing.
                        if (!string.IsNullOrWhiteSpace(strFullPath))
                        {
                            listModelAttach = SingleFileExtractCfg.GetInstance().GetExtractCfg(FileHelper.GetFileRealExtention(strFullPath), "Pdm3DDocumentRev");
                        }

                        //模型的属性‘文件描述’，按照配置文件拷贝到图纸属性中
                        _ReAttachProp(jnodeDwg, jModelCloneNode, listModelAttach);
                    }
                }
            }
        }

        /// <summary>
        /// 文件的属性按照配置文件的配置，拷贝到绘图属性上
        /// </summary>
        /// <param name="_jnodeDraw">绘图数据节点</param>
        /// <param name="_jnodeModel">模型数据节点</param>
        /// <param name="_lstCfg">绘图属性配置文件</param>
        private void _ReAttachProp(BritezaGraphNode _jnodeDraw, BritezaGraphNode _jnodeModel, IList<BritezaObject> _lstCfg)
        {
            if (_lstCfg.Count == 0)
            {
                return;
            }

            foreach(BritezaObject refObj in _lstCfg)
            {
                string strLocType = refObj.GetPropVal("LocationType");
                string strMatchProp = refObj.GetPropVal("MatchProp").ToLower();
                int iLocType = -1;
                // Entries whose LocationType is missing or not a number fail TryParse and are
                // skipped, as are other location types; only SVR_ATTR entries copy a value.
                if(int.TryParse(strLocType, out iLocType ) && iLocType == (int)ExtractLocType.SVR_ATTR)
                {
                    // The value is read from the model child node's entity and written to the
                    // drawing under the same lowercased property name.
                    _jnodeDraw.entity.SetPropVal(strMatchProp, _jnodeModel.entity.GetPropVal(strMatchProp));
                }
            }
        }
    }
}
