/*
 * An exception built from an error level and a message; the message becomes Exception.Message.
 */
using System;

namespace Briteza.Base.Global
{
    public enum emErrorCodeLevel
    {
        emErrorCodeLevel_Error,
        Base_JsonErr,
    }

    public class ITMException : Exception
    {
        public ITMException(emErrorCodeLevel _emLevel, String _strMessage)
            : base(_strMessage)
        {
        }
    }
}
