/*
 * Decides whether a file, given by path or extension, may use an integration job, first requiring
 * its type to be authorized and then checking the flag for that job.
 */
using Briteza.Base.Object;
using Briteza.Pdm.Configuration;
using System;

namespace Briteza.Pdm.EngineIntegration
{
    public static class IntegrationInfo
    {
        public static bool IsSupportIntegration(String _strFileExtOrName, String _strIntegrationType)
        {
            PdmFileType pdmFileType = new PdmFileType(_strFileExtOrName);
            if(!pdmFileType.IsAuthorizeIntegration)
            {
                return false;
            }

            switch (_strIntegrationType)
            {
                case "Extract":
                    return pdmFileType.IsSupportExtract;
                case "Write":
                    return pdmFileType.IsSupportWrite;
                case "Signature":
                    return pdmFileType.IsSupportSignature;
                // An empty type accepts any of the three jobs; any other name is refused.
                case "":
                    return pdmFileType.IsSupportExtract || pdmFileType.IsSupportWrite || pdmFileType.IsSupportSignature;
                default:
                    return false;
            }
        }
    }
}
