/*
 * Answers, per file, which integration jobs apply, using the application and file types worked out
 * by the base class. Each IsSupport property first picks yes or no from those two types. A yes
 * stands only when the file's extension is non-empty and the per-extension settings in
 * SingleFileTypeCfg still enable that job. IsAuthorizeIntegration reads the application type
 * alone, and IsImplementationIntegration is true when any of the three support properties is.
 */
using Briteza.Base.DataHandler;
using Briteza.Base.Global;
using Briteza.Base.Object;
using Briteza.Pdm.Configuration;
using System;

namespace Briteza.Pdm.EngineIntegration
{
    public class PdmFileType : BritezaFileType
    {
        /// <summary>
        /// Extension taken from the constructor argument by FileHelper; it serves only as the key
        /// for the per-extension switches, and an empty value makes every support answer false.
        /// </summary>
        private String m_strFileExt;
        public PdmFileType(String _strFilePathOrExt)
            : base(_strFilePathOrExt)
        {
            this.m_strFileExt = FileHelper.GetFileRealExtention(_strFilePathOrExt);
        }

        /// <summary>
        /// 是否支持文件属性提取
        /// </summary>
        public override Boolean IsSupportExtract
        {
            get
            {
                Boolean b = false;
                // Designer, EmsMech and Office types are extractable outright, Testing_ME only for
                // IDR and IQR, and viewers only for PDF; Assembly and unlisted types never are.
                switch (base.AppType)
                {
                    case emBritezaFileAppType.Designer_ME:
                    case emBritezaFileAppType.Designer_EE:
                    case emBritezaFileAppType.EmsMech:
                        b = true;
                        break;
                    case emBritezaFileAppType.Testing_ME:
                        switch (base.FileType)
                        {
                            case emBritezaFileType.IMA:
                                b = false;
                                break;
                            case emBritezaFileType.IDR:
                            case emBritezaFileType.IQR:
                                b = true;
                                break;
                            default:
                                b = false;
                                break;
                        }
                        break;
                    case emBritezaFileAppType.Viewer_ME:
                    case emBritezaFileAppType.Viewer_EE:
                        if (base.FileType == emBritezaFileType.PDF)
                        {
                            b = true;
                        }
                        else
                        {
                            b = false;
                        }
                        break;
                    case emBritezaFileAppType.Office:
                        b = true;
                        break;
                    case emBritezaFileAppType.Assembly:
                        b = false;
                        break;
                    default:
                        b = false;
                        break;
                }

                //判断是否已关闭该类型的提取
                if (b)
                {
                    if (String.IsNullOrEmpty(m_strFileExt))
                    {
                        return false;
                    }
                    else
                    {
                        return SingleFileTypeCfg.GetInstance().IsChooseExtract(m_strFileExt);
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 是否支持签名
        /// </summary>
        public override Boolean IsSupportSignature
        {
            get
            {
                Boolean b = false;
                // Eagle and Acupoint are accepted here too, but Acupoint is absent from
                // IsAuthorizeIntegration, so IntegrationInfo's first gate still turns it away.
                switch (base.AppType)
                {
                    case emBritezaFileAppType.Designer_ME:
                    case emBritezaFileAppType.Designer_EE:
                    case emBritezaFileAppType.Viewer_ME:
                        b = true;
                        break;
                    case emBritezaFileAppType.Viewer_EE:
                        // Viewer_EE signs only NX_P and PDF; JPG and all other types are refused.
                        switch (base.FileType)
                        {
                            case emBritezaFileType.NX_P:
                            case emBritezaFileType.PDF:
                                b = true;
                                break;
                            case emBritezaFileType.JPG:
                                b = false;
                                break;
                            default:
                                b = false;
                                break;
                        }
                        break;
                    case emBritezaFileAppType.Testing_ME:
                        switch (base.FileType)
                        {
                            case emBritezaFileType.IMA:
                                b = true;
                                break;
                            case emBritezaFileType.IDR:
                            case emBritezaFileType.IQR:
                                b = false;
                                break;
                            default:
                                b = false;
                                break;
                        }
                        break;
                    case emBritezaFileAppType.Office:
                        // Office signing takes DOC only, whereas extraction and write-back accept
                        // every Office type.
                        switch (base.FileType)
                        {
                            case emBritezaFileType.DOC:
                                b = true;
                                break;
                            case emBritezaFileType.XLSX:
                            case emBritezaFileType.XLS:
                                b = false;
                                break;
                            default:
                                b = false;
                                break;
                        }
                        break;
                    case emBritezaFileAppType.EmsMech:
                        // EmsMech signs parts and drawings but not assemblies.
                        switch (base.FileType)
                        {
                            case emBritezaFileType.EMS_PRT:
                                b = true;
                                break;
                            case emBritezaFileType.EMS_DRW:
                                b = true;
                                break;
                            case emBritezaFileType.EMS_ASM:
                                b = false;
                                break;
                            default:
                                b = false;
                                break;
                        }
                        break;
                    case emBritezaFileAppType.Eagle:
                        b = true;
                        break;
                    case emBritezaFileAppType.Acupoint:
                        b = true;
                        break;
                    case emBritezaFileAppType.Assembly:
                        b = false;
                        break;
                    default:
                        b = false;
                        break;
                }

                //判断是否已关闭该类型的签名
                if (b)
                {
                    if (String.IsNullOrEmpty(m_strFileExt))
                    {
                        return false;
                    }
                    else
                    {
                        return SingleFileTypeCfg.GetInstance().IsChooseSignature(m_strFileExt);
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 是否支持反写
        /// </summary>
        public override Boolean IsSupportWrite
        {
            get
            {
                Boolean b = false;
                // Write-back accepts six application types outright; only Viewer_EE narrows by
                // file type, to NX_P and PDF.
                switch (base.AppType)
                {
                    case emBritezaFileAppType.Designer_ME:
                    case emBritezaFileAppType.Designer_EE:
                    case emBritezaFileAppType.Viewer_ME:
                    case emBritezaFileAppType.EmsMech:
                    case emBritezaFileAppType.Testing_ME:
                    case emBritezaFileAppType.Office:
                        b = true;
                        break;
                    case emBritezaFileAppType.Assembly:
                        b = false;
                        break;
                    case emBritezaFileAppType.Viewer_EE:
                        switch (base.FileType)
                        {
                            case emBritezaFileType.NX_P:
                            case emBritezaFileType.PDF:
                                b = true;
                                break;
                            case emBritezaFileType.JPG:
                                b = false;
                                break;
                            default:
                                b = false;
                                break;
                        }
                        break;
                    default:
                        b = false;
                        break;
                }

                //判断是否已关闭该类型的反写
                if (b)
                {
                    if (String.IsNullOrEmpty(m_strFileExt))
                    {
                        return false;
                    }
                    else
                    {
                        return SingleFileTypeCfg.GetInstance().IsChooseWrite(m_strFileExt);
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 是否授权集成
        /// </summary>
        public Boolean IsAuthorizeIntegration
        {
            get
            {
                // Depends on the application type alone, with no per-extension setting, and is the
                // first gate IntegrationInfo applies before any job flag.
                switch (base.AppType)
                {
                    case emBritezaFileAppType.Designer_ME:
                    case emBritezaFileAppType.Designer_EE:
                    case emBritezaFileAppType.Viewer_ME:
                    case emBritezaFileAppType.Viewer_EE:
                    case emBritezaFileAppType.Testing_ME:
                    case emBritezaFileAppType.Office:
                    case emBritezaFileAppType.EmsMech:
                    case emBritezaFileAppType.Eagle:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// 是否已实现集成
        /// </summary>
        public Boolean IsImplementationIntegration
        {
            get
            {
                // Evaluates the three support getters in turn, each of which may read
                // SingleFileTypeCfg, and stops at the first true.
                return this.IsSupportExtract || this.IsSupportSignature || this.IsSupportWrite;
            }
        }
    }
}
