/*
 * Checks how BomIntegration turns extracted drawing trees into part and document BOM graphs, how
 * DrawingModelConnecter links 3D models to drawings, and which match properties get stamped on
 * nodes. Most cases pass the two sample drawings through DrawingIntegration.Extract_SameExt, each
 * copied to a fresh folder first, and then inspect the roots, children and relation properties of
 * the graph. The other cases build small trees by hand with Node, so each one sets only the props
 * that the rule under check reads.
 */
using Briteza.Base.Object;
using Briteza.Pdm.EngineIntegration;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class BomIntegrationTests
{
    /// <summary>
    /// Builds a node from comma-separated key=value pairs plus child nodes, so "code=A,name=B" sets
    /// code to A and name to B. Each non-empty segment must contain '=', and values can't hold ','
    /// or '='. "code= " keeps a single space as the value, because only empty segments are dropped.
    /// </summary>
    static BritezaGraphNode Node(string _strProps, params BritezaGraphNode[] _children)
    {
        var node = new BritezaGraphNode { entity = new BritezaObject(), relation = new BritezaLink() };
        foreach (var prop in _strProps.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
        {
            node.entity.SetPropVal(prop[0], prop[1]);
        }
        node.children.AddRange(_children);
        return node;
    }

    /// <summary>
    /// The tests rely on the returned order, with JS-100 at index 0 and JS-110 at index 1.
    /// </summary>
    static IList<BritezaGraphNode> ExtractSamples(string _strType)
    {
        return DrawingIntegration.Extract_SameExt(new[] { DrawingIntegrationTests.CopySample("JS-100.dwg"), DrawingIntegrationTests.CopySample("JS-110.dwg") }, _strType);
    }

    [Fact]
    public void PartBomGraftsMatchedDrawingsAndMergesDuplicateRows()
    {
        // JS-100's detail rows list JS-110 at positions 1 and 4, so the report names that pair and
        // the two rows become one child with quantity 2.
        var graph = BomIntegration.GeneralPartBomFromExtractInfo(ExtractSamples("PlmPart"), out var dicSame, out string strReport);

        // Each drawing is extracted once, so no group of duplicate drawings is reported.
        Assert.Empty(dicSame);
        Assert.Equal("图纸[JS-100.dwg]明细表第1行与第4行重复.(检测值:js-110;),已合并数量\r\n", strReport);
        // JS-110 is a row of JS-100, so only JS-100 is left as a root.
        var root = Assert.Single(graph.roots);
        Assert.Equal("JS-100", root.entity.GetPropVal("code"));
        Assert.Equal(new[] { "JS-110", "JS-120", "GB/T 5782" }, root.children.Select(c => c.entity.GetPropVal("code")));
        // The merged row is grafted with JS-110's own drawing tree, which gives it rev B and the
        // JS-111 child.
        var shaft = root.children[0];
        Assert.Equal("2", shaft.relation.GetPropVal("AssemblyQuantity"));
        Assert.Equal("B", shaft.entity.GetPropVal("rev"));
        Assert.Equal("JS-111", shaft.children.Single().entity.GetPropVal("code"));
        // GB/T 5782 has no drawing, so it gets a match value with the same code;name;material;
        // layout as the standard part in MatchStampingRules.
        Assert.Equal("GB/T 5782;螺栓 M8x30;;", root.children[2].entity.GetPropVal("*matchVaule*"));
        // Every node, root or row, gets the part type and part link type, and both ids stay 0.
        Assert.All(graph.GetAllNodes(), n => Assert.Equal(("PlmPart", "PdmPartPartLink", 0L, 0L), (n.entity.type, n.relation.lType, n.entity.id, n.relation.lId)));
    }

    [Fact]
    public void PartBomDuplicateDrawingsKeepPartType()
    {
        var lstTree = ExtractSamples("PlmPart");
        // A second extraction of JS-110.dwg puts the same drawing into the list twice.
        lstTree.Add(DrawingIntegration.Extract_SameExt(new[] { DrawingIntegrationTests.CopySample("JS-110.dwg") }, "PlmPart")[0]);

        BomIntegration.GeneralPartBomFromExtractInfo(lstTree, out var dicSame, out _);

        // The one duplicate group keeps the part and part-link types on every node.
        Assert.All(Assert.Single(dicSame).Value, n => Assert.Equal(("PlmPart", "PdmPartPartLink"), (n.entity.type, n.relation.lType)));
    }

    [Fact]
    public void DocBomKeepsInputDrawingsAndFoldsDuplicates()
    {
        var lstTree = ExtractSamples("PdmDocumentRev");
        var copy = DrawingIntegration.Extract_SameExt(new[] { DrawingIntegrationTests.CopySample("JS-110.dwg") }, "PdmDocumentRev")[0];
        // Distinct *docID*1 values, 11 and 12, make it visible which JS-110 copy the folded row
        // takes its id from.
        lstTree[1].entity.SetPropVal("*docID*1", "11");
        copy.entity.SetPropVal("*docID*1", "12");
        lstTree.Add(copy);

        var graph = BomIntegration.GeneralDocBomFromExtractInfo(lstTree);

        // JS-110 stays a root even though it is a row of JS-100, but only as the last copy: the
        // earlier tree at index 1 is dropped.
        Assert.Equal(new[] { "JS-100", "JS-110" }, graph.roots.Select(r => r.entity.GetPropVal("code")));
        Assert.Same(copy, graph.roots[1]);
        var row = Assert.Single(graph.roots[0].children);
        // The folded row takes 12, the later copy's id, as *docID*2, and its *docCount* of 2
        // counts both input rows.
        Assert.Equal(("JS-110", "12", "2"), (row.entity.GetPropVal("code"), row.entity.GetPropVal("*docID*2"), row.entity.GetPropVal("*docCount*")));
        // Unlike the part BOM, rows in the document BOM are not grafted with the drawing's own
        // children.
        Assert.Empty(row.children);
        Assert.Equal("二维图纸", graph.roots[0].entity.GetPropVal("DocCategory"));
        Assert.All(graph.GetAllNodes(), n => Assert.Equal(("PdmDocumentRev", "PdmDocumentRevHierarchy"), (n.entity.type, n.relation.lType)));
    }

    [Fact]
    public void PartBom3DRootsAreTreesNoOtherTreeContains()
    {
        // The standalone shaft differs from asm's shaft child only in the trailing version number,
        // and it must not be kept as a root.
        var asm = Node("fullpath=/m/asm.asm.2,*part_3D=1", Node("fullpath=/m/shaft.prt.1,*part_3D=1"), Node("fullpath=/m/asm.drw.1,*drawing_3D=1"));
        var shaft = Node("fullpath=/m/shaft.prt.3,*part_3D=1,code=JS-110");

        var graph = BomIntegration.GeneralPartBomFromExtractInfo_3D(new[] { asm, shaft });

        Assert.Same(asm, Assert.Single(graph.roots));
        // The *part_3D and *drawing_3D flags choose the types, so the .drw child becomes a 3D
        // document linked by PdmPart3DDocument.
        Assert.Equal(new[] { "PlmPart", "PlmPart", "Pdm3DDocumentRev" }, graph.GetAllNodes().Select(n => n.entity.type));
        Assert.Equal("PdmPart3DDocument", asm.children[1].relation.lType);

        // A node with no 3D flag is rejected.
        var ex = Assert.Throws<Exception>(() => BomIntegration.GeneralPartBomFromExtractInfo_3D(new[] { Node("fullpath=/m/a.prt") }));
        Assert.Equal("处理的3D数据异常！请联系技术开发人员!", ex.Message);
    }

    [Fact]
    public void ConnectDrawAndModelCopiesOnlyServerAttributes()
    {
        var model = Node("*3DMatchVaule*=JS-110,*fullpath*=/m/js-110.prt.1,description=输出轴,weight=3.2");
        // The drawing key js-110 matches the model key JS-110 even though the case differs, while
        // JS-120 matches no model.
        var drawing = Node("*3DMatch2D*=js-110");
        var other = Node("*3DMatch2D*=JS-120");

        // The first model has no full path: the rules follow each linked model's own file.
        new DrawingModelConnecter().ConnectDrawAndModel(new[] { Node("*3DMatchVaule*=JS-130"), model }, new[] { drawing, other });

        var child = Assert.Single(drawing.children);
        // The linked child gets its own entity and does not share the model's.
        Assert.NotSame(model.entity, child.entity);
        Assert.Equal("Pdm3DDocumentRevModelDrawing", child.relation.lType);
        // Only description is copied to the drawing; weight stays off it.
        Assert.Equal("输出轴", drawing.entity.GetPropVal("description"));
        Assert.False(drawing.entity.IsPropDefine("weight"));
        Assert.Empty(other.children);
    }

    [Fact]
    public void MatchStampingRules()
    {
        // An empty *3DMatchVaule* stamps nothing, while a non-empty one becomes the match value,
        // with *3DMatchVaule* as the match prop.
        var empty3D = Node("code=JS-100,*3DMatchVaule*=");
        var model3D = Node("code=JS-100,*3DMatchVaule*=M-1");
        BomIntegration._HandleObjectMatchAndProp(empty3D, false);
        BomIntegration._HandleObjectMatchAndProp(model3D, false);
        Assert.False(empty3D.entity.IsPropDefine("*matchProp*"));
        Assert.Equal(("*3DMatchVaule*", "M-1"), (model3D.entity.GetPropVal("*matchProp*"), model3D.entity.GetPropVal("*matchVaule*")));

        // A standard part's limited rule keeps the blank material; the unlimited rule needs a code.
        var standard = Node("code=GB/T 93,name=垫圈");
        // A code of one space counts as no code.
        var noCode = Node("code= ,name=垫片");
        // The rows are stamped by passing their parent.
        BomIntegration._HandleObjectMatchAndProp(Node("code=JS-100", standard, noCode), false);
        Assert.Equal(("code;name;material;", "GB/T 93;垫圈;;"), (standard.entity.GetPropVal("*matchProp*"), standard.entity.GetPropVal("*matchVaule*")));
        Assert.False(noCode.entity.IsPropDefine("*matchProp*"));
    }

    [Fact]
    public void DrawingCycleThrows()
    {
        // A contains B and B contains A, so grafting would never end, and the build throws
        // instead.
        var lstTree = new[] { Node("code=A", Node("code=B")), Node("code=B", Node("code=A")) };
        var ex = Assert.Throws<Exception>(() => BomIntegration.GeneralPartBomFromExtractInfo(lstTree, out _, out _));
        Assert.StartsWith("图纸提取产生循环递归", ex.Message);
    }
}
