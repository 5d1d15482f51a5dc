using System;
using System.IO;
using System.Linq;

namespace Briteza.Base.DataHandler
{
    public static class FileHelper
    {
        /// <summary>
        /// The file name without a trailing numeric version: "a.prt.3" gives "a.prt".
        /// </summary>
        public static String GetFileRealName(String _strPathFile)
        {
            String strName = Path.GetFileName(_strPathFile ?? "");
            String strExt = Path.GetExtension(strName);
            if (strExt.Length > 1 && strExt.Skip(1).All(Char.IsDigit))
            {
                strName = Path.GetFileNameWithoutExtension(strName);
            }
            return strName;
        }

        /// <summary>
        /// The lower-case extension with its dot, the numeric version ignored: "a.prt.3" and ".prt"
        /// give ".prt"; "" when there is none.
        /// </summary>
        public static String GetFileRealExtention(String _strPathFileOrExt)
        {
            return Path.GetExtension(GetFileRealName(_strPathFileOrExt)).ToLowerInvariant();
        }
    }
}
