// Stand-in for the PC Carer message service (a server that can't be had here): hosts MessageServiceSoap
// with basicHttpBinding at http://127.0.0.1:PORT/MessageService.asmx and serves the <Message ID Title
// Content WebLink/> elements of its data file, answering GetMessages with each message whose ID is not
// in the list sent. It prints one line a call.
// It stands in for the Evritra machine-info server too: a GET of http://127.0.0.1:EVRITRA_PORT/Evritra/?sn=SN
// answers, encoded GB2312, the Info of the data file's <Machine SN Info/> element for that serial number.
// Usage: mono MessageServer.exe PORT EVRITRA_PORT DATAFILE
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.ServiceModel;
using System.Xml.Linq;
using Evvitor.PCCarer.Client.Framework.Communication.MessageService;

namespace Evvitor.PCCarer.Stubs
{
    public class MessageServer : MessageServiceSoap
    {
        private static string dataFile;

        public WebMessage[] GetMessages(ArrayOfInt escapedID)
        {
            WebMessage[] messages = XElement.Load(dataFile).Elements("Message")
                .Select(e => new WebMessage { ID = (int)e.Attribute("ID"), Title = (string)e.Attribute("Title"), Content = (string)e.Attribute("Content"), WebLink = (string)e.Attribute("WebLink") })
                .Where(m => !escapedID.Contains(m.ID)).ToArray();
            Console.WriteLine("GetMessages escaped [{0}] returned [{1}]", string.Join(",", escapedID), string.Join(",", messages.Select(m => m.ID)));
            return messages;
        }

        public static void Main(string[] args)
        {
            dataFile = args[2];
            ServiceHost host = new ServiceHost(typeof(MessageServer), new Uri("http://127.0.0.1:" + args[0] + "/"));
            host.AddServiceEndpoint(typeof(MessageServiceSoap), new BasicHttpBinding(), "MessageService.asmx");
            host.Open();
            HttpListener evritra = new HttpListener();
            evritra.Prefixes.Add("http://127.0.0.1:" + args[1] + "/Evritra/");
            evritra.Start();
            Console.WriteLine("listening");
            while (true)
            {
                HttpListenerContext context = evritra.GetContext();
                string sn = context.Request.QueryString["sn"];
                string info = XElement.Load(dataFile).Elements("Machine").Where(e => (string)e.Attribute("SN") == sn)
                    .Select(e => (string)e.Attribute("Info")).FirstOrDefault();
                Console.WriteLine("Evritra sn {0} {1}", sn, info == null ? "unknown" : "answered");
                context.Response.StatusCode = info == null ? 404 : 200;
                byte[] body = Encoding.GetEncoding("GB2312").GetBytes(info ?? string.Empty);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
