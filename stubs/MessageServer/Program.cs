// Stand-in for the PC Carer message service (a server that can't be had here): hosts MessageServiceSoap
// with basicHttpBinding at http://127.0.0.1:PORT/MessageService.asmx and serves the <Message ID Title
// Content WebLink/> elements of its data file, answering GetMessages with each message whose ID is not
// in the list sent. It prints one line a call.
// Usage: mono MessageServer.exe PORT DATAFILE
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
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
            dataFile = args[1];
            ServiceHost host = new ServiceHost(typeof(MessageServer), new Uri("http://127.0.0.1:" + args[0] + "/"));
            host.AddServiceEndpoint(typeof(MessageServiceSoap), new BasicHttpBinding(), "MessageService.asmx");
            host.Open();
            Console.WriteLine("listening");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
