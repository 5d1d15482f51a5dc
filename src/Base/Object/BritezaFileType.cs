/*
 * Maps a file's real extension, with any numeric version dropped, to an application and a file
 * kind through one fixed table. The constructor looks the extension up once. An extension missing
 * from the table, or no extension at all, leaves both properties at their first enum member,
 * Unknown. The three capability flags return false here and are virtual, so derived types can
 * override them.
 */
using Briteza.Base.DataHandler;
using System;
using System.Collections.Generic;

namespace Briteza.Base.Object
{
    public enum emBritezaFileAppType
    {
        Unknown,
        Designer_ME,
        Designer_EE,
        EmsMech,
        Testing_ME,
        Viewer_ME,
        Viewer_EE,
        Office,
        Assembly,
        Eagle,
        Acupoint,
    }

    public enum emBritezaFileType
    {
        Unknown,
        IMA,
        IDR,
        IQR,
        PDF,
        NX_P,
        JPG,
        DOC,
        XLS,
        XLSX,
        EMS_PRT,
        EMS_DRW,
        EMS_ASM,
    }

    /// <summary>
    /// The application and file kind of a file, from its real extension. Subclasses decide which
    /// operations a kind supports.
    /// </summary>
    public class BritezaFileType
    {
        /// <summary>
        /// Keys are lower-case with the dot, matching what GetFileRealExtention returns, so
        /// "A.DWG.2" finds ".dwg" even with the default case-sensitive comparer. Six entries (.dwg,
        /// .dsn, .dwf, .asy, .brd, .acp) name an application but leave the file kind Unknown.
        /// </summary>
        private static readonly Dictionary<String, (emBritezaFileAppType, emBritezaFileType)> m_dicExtType = new Dictionary<String, (emBritezaFileAppType, emBritezaFileType)>
        {
            { ".dwg", (emBritezaFileAppType.Designer_ME, emBritezaFileType.Unknown) },
            { ".dsn", (emBritezaFileAppType.Designer_EE, emBritezaFileType.Unknown) },
            { ".prt", (emBritezaFileAppType.EmsMech, emBritezaFileType.EMS_PRT) },
            { ".drw", (emBritezaFileAppType.EmsMech, emBritezaFileType.EMS_DRW) },
            { ".asm", (emBritezaFileAppType.EmsMech, emBritezaFileType.EMS_ASM) },
            { ".ima", (emBritezaFileAppType.Testing_ME, emBritezaFileType.IMA) },
            { ".idr", (emBritezaFileAppType.Testing_ME, emBritezaFileType.IDR) },
            { ".iqr", (emBritezaFileAppType.Testing_ME, emBritezaFileType.IQR) },
            { ".dwf", (emBritezaFileAppType.Viewer_ME, emBritezaFileType.Unknown) },
            { ".pdf", (emBritezaFileAppType.Viewer_EE, emBritezaFileType.PDF) },
            { ".jpg", (emBritezaFileAppType.Viewer_EE, emBritezaFileType.JPG) },
            { ".doc", (emBritezaFileAppType.Office, emBritezaFileType.DOC) },
            { ".xls", (emBritezaFileAppType.Office, emBritezaFileType.XLS) },
            { ".xlsx", (emBritezaFileAppType.Office, emBritezaFileType.XLSX) },
            { ".asy", (emBritezaFileAppType.Assembly, emBritezaFileType.Unknown) },
            { ".brd", (emBritezaFileAppType.Eagle, emBritezaFileType.Unknown) },
            { ".acp", (emBritezaFileAppType.Acupoint, emBritezaFileType.Unknown) },
        };

        public emBritezaFileAppType AppType { get; }
        public emBritezaFileType FileType { get; }

        public BritezaFileType(String _strFilePathOrExt)
        {
            (emBritezaFileAppType, emBritezaFileType) type;
            // A miss assigns nothing, so both properties stay at default, Unknown. For example,
            // "a.txt" gives Unknown/Unknown, and "a.xlsx.4" strips ".4" and gives Office/XLSX.
            if (m_dicExtType.TryGetValue(FileHelper.GetFileRealExtention(_strFilePathOrExt), out type))
            {
                (this.AppType, this.FileType) = type;
            }
        }

        public virtual Boolean IsSupportExtract { get { return false; } }
        public virtual Boolean IsSupportSignature { get { return false; } }
        public virtual Boolean IsSupportWrite { get { return false; } }
    }
}
