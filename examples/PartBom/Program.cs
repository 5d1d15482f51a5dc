// Extracts drawings as parts and prints their part BOM: the sample drawings, or the drawings named
// on the command line (all of one extension).
using Briteza.Base.Object;
using Briteza.Pdm.EngineIntegration;
using System;
using System.IO;
using System.Linq;

public static class Program
{
    public static void Main(string[] args)
    {
        string[] files = args.Length > 0 ? args : Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "samples"), "*.dwg").OrderBy(f => f).ToArray();
        var trees = DrawingIntegration.Extract_SameExt(files, "PlmPart");
        var bom = BomIntegration.GeneralPartBomFromExtractInfo(trees, out _, out string report);
        foreach (var root in bom.roots)
        {
            Print(root, 0);
        }
        Console.WriteLine();
        Console.WriteLine("重复行:");
        Console.WriteLine(report == "" ? "无" : report.TrimEnd());
    }

    static void Print(BritezaGraphNode node, int level)
    {
        Console.WriteLine("{0}{1}  [{2}]  x{3}", new string(' ', level * 2), node.entity.GetPropVal("name"),
            node.entity.GetPropVal("*matchVaule*"), node.relation.GetPropVal("AssemblyQuantity"));
        foreach (var child in node.children)
        {
            Print(child, level + 1);
        }
    }
}
