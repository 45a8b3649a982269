/*
 * Reads machine identifiers from the native Midlib library through MidlibWrapper. Each static
 * getter fills a fresh STRINGPARAM through one native call and treats a return of 1 as success.
 * Any exception from the call, such as the library failing to load, is rethrown as an FwException
 * of type EM_ERROR_COMM, with the original exception kept as the inner exception. The class is
 * abstract and has only static members, so it is used without an instance.
 */
using System;

using Evvitor.PCCarer.Client.Framework;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    /// <summary>
    /// 设备唯一ID类
    /// </summary>
    public abstract class DeviceID
    {
        /// <summary>
        /// 获取设备PSN
        /// </summary>
        /// <returns></returns>
        public static String GetPsn()
        {
            try
            {
                // The struct is passed by reference so the native side can fill StringParam in
                // place.
                STRINGPARAM stParam = new STRINGPARAM();
                int iRet = MidlibWrapper.MID_GetPSN(ref stParam);
                // On failure GetPsn returns an empty string, while the other getters return null,
                // so callers test this one for empty rather than null.
                if (iRet == 1)
                {
                    return stParam.StringParam;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                throw new FwException("Midlib is not compeletly installed",e,FwErrorType.EM_ERROR_COMM);
            };
        }

        public static String GetUUID()
        {
            try
            {
                STRINGPARAM stParam = new STRINGPARAM();
                int iRet = MidlibWrapper.MID_GetUUID(ref stParam);
                if (iRet == 1)
                    return stParam.StringParam; 
                return null;
            }
            catch (Exception e)
            {
                throw new FwException("Midlib is not compeletly installed", e,FwErrorType.EM_ERROR_COMM);
            };
        }

        public static String GetPCName()
        {
            try
            {
                STRINGPARAM stParam = new STRINGPARAM();
                int iRet = MidlibWrapper.MID_GetPCName(ref stParam);
                if (iRet == 1)
                    return stParam.StringParam;
                return null;
            }
            catch (Exception e)
            {
                throw new FwException("Midlib is not compeletly installed",e,FwErrorType.EM_ERROR_COMM);
            };
        }

        public static String GetProductVersion()
        {
            try
            {
                STRINGPARAM param = new STRINGPARAM();
                int iRet = MidlibWrapper.MID_GetProductVersion(ref param);
                if (iRet == 1)
                    return param.StringParam;
                return null;
            }
            catch (Exception e)
            {
                throw new FwException("Midlib is not compeletly installed",e,FwErrorType.EM_ERROR_COMM);
            };
        }

        public static String GetPNList()
        {
            try
            {
                STRINGPARAM param = new STRINGPARAM();
                int iRet = MidlibWrapper.MID_GetPNList(ref param);
                if (iRet == 1)
                    return param.StringParam;
                return null;
            }
            catch (Exception e)
            {
                throw new FwException("Midlib is not compeletly installed", e, FwErrorType.EM_ERROR_COMM);
            };
        }
    }
}
