/*
 * Runs DrawingIntegration against sample drawings copied to fresh temp folders: reading
 * title-block and detail-row values, writing changes back and reading them again, signing a
 * drawing and a PDF, and the helper's error paths. The samples are line-based text, because the
 * asserts look for lines in the signed files and a rewritten file with a bad line is rejected. PDF
 * signing reads WebData/SysPdfPageSize.json, so one case moves that file away and restores it in a
 * finally block.
 */
using Briteza.Base.Object;
using Briteza.Pdm.EngineIntegration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The helper names its parameter files by the second, so two calls at once may clash on a name.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DrawingIntegrationTests
{
    /// <summary>
    /// Copies the sample drawings to a new folder, so that writing and signing leave them as they are.
    /// </summary>
    public static string CopySample(string _strFileName)
    {
        // A new subfolder for each call keeps the sample's own file name without clashing with
        // other copies. The folders are not deleted afterwards.
        string strDir = Directory.CreateTempSubdirectory().FullName;
        string strPath = Path.Combine(strDir, _strFileName);
        // Samples are read from a data folder next to the test assembly.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", _strFileName), strPath);
        return strPath;
    }

    [Fact]
    public void ExtractReadsTitleBlockAndDetailRows()
    {
        string strPath = CopySample("JS-100.dwg");
        // JS-100 is passed as a path the test keeps, so *fullpath* can be compared against it
        // below.
        var lstTree = DrawingIntegration.Extract_SameExt(new[] { strPath, CopySample("JS-110.dwg") }, "PlmPart");

        Assert.Equal(2, lstTree.Count);
        BritezaGraphNode node = lstTree[0];
        Assert.Equal("JS-100", node.entity.GetPropVal("code"));
        Assert.Equal("减速器", node.entity.GetPropVal("name"));
        Assert.Equal(strPath, node.entity.GetPropVal("*fullpath*"));
        Assert.NotNull(node.relation);
        // Extraction keeps both JS-110 rows; they are merged only when the BOM is built.
        Assert.Equal(new[] { "JS-110", "JS-120", "GB/T 5782", "JS-110" }, node.children.Select(c => c.entity.GetPropVal("code")));
        Assert.Equal("螺栓 M8x30", node.children[2].entity.GetPropVal("name"));
        // The quantity sits on the row's relation, not on its entity.
        Assert.Equal("4", node.children[2].relation.GetPropVal("AssemblyQuantity"));
        Assert.Equal("平键", lstTree[1].children.Single().entity.GetPropVal("name"));
    }

    [Fact]
    public void WrittenValuesAreExtractedAgain()
    {
        string strPath = CopySample("JS-110.dwg");
        var node = DrawingIntegration.Extract_SameExt(new[] { strPath }, "PlmPart")[0];
        node.entity.SetPropVal("rev", "C");
        node.children[0].relation.SetPropVal("AssemblyQuantity", "3");

        // Write_SameExt takes a map from file path to trees. The entity's rev and the first row's
        // relation quantity both come back after another extraction.
        DrawingIntegration.Write_SameExt(new Dictionary<string, IList<BritezaGraphNode>> { { strPath, new[] { node } } });

        node = DrawingIntegration.Extract_SameExt(new[] { strPath }, "PlmPart")[0];
        Assert.Equal("C", node.entity.GetPropVal("rev"));
        Assert.Equal("3", node.children[0].relation.GetPropVal("AssemblyQuantity"));
    }

    [Fact]
    public void SignsDrawingAndPdfOnlyWithPageSizeTable()
    {
        BritezaObject objSign = new BritezaObject();
        // Keys of the signature object are field labels and values are the signer names, written
        // as label=name lines.
        objSign.SetPropVal("设计", "张三");
        // The drawing's signature entry runs the 64-bit copy of the program.
        string strDwg = CopySample("JS-100.dwg");
        DrawingIntegration.Signature_SameExt(new Dictionary<string, IList<BritezaObject>> { { strDwg, new[] { objSign } } });
        Assert.Contains("设计=张三", File.ReadAllLines(strDwg));

        string strPdf = CopySample("JS-100.pdf");
        DrawingIntegration.Signature_SameExt(new Dictionary<string, IList<BritezaObject>> { { strPdf, new[] { objSign } } });
        // The PDF line gains the page size from the table, 420x297 for this A3 sample.
        Assert.Contains("设计=张三 @420x297", File.ReadAllLines(strPdf));

        string strTable = Path.Combine(AppContext.BaseDirectory, "WebData", "SysPdfPageSize.json");
        // With the table moved away, signing the PDF fails and the message names A3.
        File.Move(strTable, strTable + ".bak");
        try
        {
            var ex = Assert.Throws<Exception>(() => DrawingIntegration.Signature_SameExt(new Dictionary<string, IList<BritezaObject>> { { strPdf, new[] { objSign } } }));
            Assert.Contains("A3", ex.Message);
        }
        finally
        {
            // The table is restored even if the assert fails, so later cases still find it.
            File.Move(strTable + ".bak", strTable);
        }
    }

    [Fact]
    public void TitleBlockIsNotSupported()
    {
        // Title blocks can't be read from .dwg files, so the result is null.
        Assert.Null(DrawingIntegration.GetTitleBlock(CopySample("JS-100.dwg")));
    }

    [Fact]
    public void HelperErrorPaths()
    {
        // This path is never created. The error message names it, and the valid first file does
        // not stop the failure.
        string strMissing = Path.Combine(Path.GetTempPath(), "JS-999.dwg");
        var ex = Assert.Throws<Exception>(() => DrawingIntegration.Extract_SameExt(new[] { CopySample("JS-100.dwg"), strMissing }, "PlmPart"));
        Assert.Contains(strMissing, ex.Message);

        string strBad = CopySample("JS-100.dwg");
        // Overwrites the copy with a title-block heading followed by a line without '=', which the
        // helper rejects and quotes in its message.
        File.WriteAllText(strBad, "[标题栏]\n图号\n");
        ex = Assert.Throws<Exception>(() => DrawingIntegration.Extract_SameExt(new[] { strBad }, "PlmPart"));
        Assert.StartsWith("集成返回失败。原因：不是文本图纸的行:图号", ex.Message);

        // No integration entry for .dsn: the helper returns null before it looks at the file.
        Assert.Null(new EngineIntegrationHelper().FileExtract(new[] { "missing.dsn" }, new List<BritezaObject>()));
    }
}
