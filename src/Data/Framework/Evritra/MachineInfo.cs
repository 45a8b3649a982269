/*
 * Fetches machine information over HTTP and returns the response text cut down by a parser. The
 * request goes to GlobalProperty.Instance.EvritraServerURL, with this device's PSN as the sn query
 * value. The body is decoded as GB2312, and errors from the web request are not caught here.
 */
using System.Collections.Generic;
using System.Text;

using System.Net;
using System.IO;

namespace Evvitor.PCCarer.Client.Framework.Communication
{
    public abstract class MachineInfo
    {
        public static string GetMachineInfo(string psn)
        {
            string url = GlobalProperty.Instance.EvritraServerURL;

            try
            {
                url += "?sn=" + DeviceID.GetPsn();

            }
            catch(FwException e)
            {
                // If the PSN cannot be read, no request is made, and the text "error:" followed by
                // the inner exception is returned instead of throwing.
                return "error:" + e.InnerException;
            }
            

            WebRequest wReq = WebRequest.Create(url);

            // 设置凭据

            wReq.Credentials = CredentialCache.DefaultCredentials;

            // 获取Http返回的响应

            using (HttpWebResponse wResp = (HttpWebResponse)wReq.GetResponse())
            {
                // 获取Response ( HttpWebResponse.GetResponseStream ()方法

                // 获取从Internet资源返回的数据流 )

                Stream respStream = wResp.GetResponseStream();

                StreamReader reader = new StreamReader(respStream,
                                                   Encoding.GetEncoding("GB2312"));

                // 读回流

                string strBuffer = reader.ReadToEnd();

                // 关闭Stream

                reader.Close();

                // 关闭Response

                respStream.Close();

                // 关闭HttpWebResponse

                wResp.Close();


                return MachineInfoParse.GetInstance().Parse(strBuffer);
            }
        }
    }

    abstract class MachineInfoParse
    {
        public abstract string Parse(string input);

        public static MachineInfoParse GetInstance()
        {
            return new DefaultMachineInfoParse();
        }
    }

    class DefaultMachineInfoParse : MachineInfoParse
    {
        /// <summary>
        /// Returns the input up to and including the first letter that directly follows a digit, or
        /// the whole input if there is no such pair. Example: for "AB12C3" the windows "AB", "B1"
        /// and "12" fail and "2C" matches with i at 3, so i becomes 4 and the result is "AB12C". An
        /// empty input gives an empty string.
        /// </summary>
        public override string Parse(string input)
        {
            bool result = true;
            int i = 0;
            while (result && i < input.Length - 1)
            {
                string pair = input.Substring(i, 2);
                if (System.Text.RegularExpressions.Regex.IsMatch(pair, "^[0-9]+[a-zA-Z]"))
                {//以数字开头
                    result = false;
                }

                i++;
            }

            return input.Substring(0, System.Math.Min(i + 1, input.Length));
        }
    }
}
