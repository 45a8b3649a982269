/*
 * Tests NetLinker against loopback listeners from Helpers.Listen. Each test builds a linker whose
 * server list holds one main server at the listener's port, connects, and checks event codes,
 * enabled state, responses to login and requests, and the raised quote events. Only the last test
 * accepts from the listener, using the accepted socket to push a line to the linker and to see
 * Close end the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using EPMTradeLib;
using Zalrilia.Apis.Communication;
using Zalrilia.Apis.Data;
using Xunit;

namespace Communication.Tests
{
    public class NetLinkerTests
    {
        /// <summary>
        /// The port is cast to short, which Helpers.Listen keeps in range; events are appended in
        /// the order raised, so events[0] is the first.
        /// </summary>
        static NetLinker Linker(TcpListener server, ServerType type, List<NetEventsEventArgs> events)
        {
            var linker = new NetLinker();
            linker.ServerList.Add(new ServerInfo("127.0.0.1", (short)server.Port(), ServerLevel.Main, type));
            linker.NetEvents += (s, e) => events.Add(e);
            return linker;
        }

        static string Value(RecordSet rs, int index)
        {
            return rs.Items[index].Value;
        }

        [Fact]
        public void LinkConnectsToTheMainServer()
        {
            var server = Helpers.Listen();
            var events = new List<NetEventsEventArgs>();
            var linker = Linker(server, ServerType.Application, events);
            linker.Connect();
            // The tests expect code 1 after a successful connect and code 2 when no server in the
            // list answers.
            Assert.Equal(1, events[0].Code);
            Assert.Same(linker.ServerList[0], events[0].ServerInfo);
            Assert.Same(linker.ServerList[0], linker.ConnectedEndPoint);
            // A successful connect writes this line to the log file in the base directory.
            Assert.Contains("0 链路 连接成功.", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zalrilia.log")));
            linker.Close();
            server.Stop();
        }

        [Fact]
        public void LinkRefusesEmptyServerListAndReportsNoServer()
        {
            // With an empty ServerList, Connect throws before any event.
            Assert.Throws<InvalidOperationException>(() => new NetLinker().Connect());

            var server = Helpers.Listen();
            // Stopping the listener first closes its port, so both the Main entry and the Backup
            // entry added at the same port are refused; the single event names the first entry and
            // the linker stays disabled.
            server.Stop();
            var events = new List<NetEventsEventArgs>();
            var linker = Linker(server, ServerType.Application, events);
            linker.ServerList.Add(new ServerInfo("127.0.0.1", (short)server.Port(), ServerLevel.Backup, ServerType.Application));
            linker.Connect();
            Assert.Equal(2, events[0].Code);
            Assert.Same(linker.ServerList[0], events[0].ServerInfo);
            Assert.False(linker.Enabled);
        }

        [Fact]
        public void ValidatedLinkBecomesEnabled()
        {
            var server = Helpers.Listen();
            var events = new List<NetEventsEventArgs>();
            var linker = Linker(server, ServerType.Quote, events);
            // With CheckCode and Retry set, this Quote link is Enabled right after Connect,
            // without Login.
            linker.CheckCode = "check";
            linker.Retry = true;
            linker.Connect();
            Assert.Equal(1, events[0].Code);
            Assert.Same(linker.ServerList[0], events[0].ServerInfo);
            Assert.True(linker.Enabled);
            linker.Close();
            server.Stop();
        }

        [Fact]
        public void LoginAndModifyPassword()
        {
            var server = Helpers.Listen();
            var responses = new List<ResponseEventArgs>();
            var linker = Linker(server, ServerType.Application, new List<NetEventsEventArgs>());
            linker.Response += (s, e) => responses.Add(e);
            linker.Connect();
            linker.Login("user", "secret", "1.0");
            Assert.Equal(4, responses[0].FunctionCode);
            var login = responses[0].RecordSet;
            // The login record set holds function code 4, user, password, version, server address,
            // server port as text, and "0", at indexes 0 to 6.
            Assert.Equal(new[] { "4", "user", "secret", "1.0", "127.0.0.1", server.Port().ToString(), "0" },
                new[] { 0, 1, 2, 3, 4, 5, 6 }.Select(i => Value(login, i)));
            Assert.True(linker.Enabled);
            Assert.True(linker.IsPassWord("secret"));

            // ModifyPassword sends function 38 with the new password at index 3, yet IsPassWord
            // keeps matching the old password until SetNewPassWord is called.
            linker.ModifyPassword("user", "secret", "better");
            Assert.Equal(38, responses[1].FunctionCode);
            Assert.Equal("better", Value(responses[1].RecordSet, 3));
            Assert.True(linker.IsPassWord("secret"));
            linker.SetNewPassWord();
            Assert.True(linker.IsPassWord("better"));
            Assert.False(linker.IsPassWord("secret"));
            linker.Close();
            server.Stop();
        }

        [Fact]
        public void RequestsAreAnswered()
        {
            var server = Helpers.Listen();
            var responses = new List<ResponseEventArgs>();
            var linker = Linker(server, ServerType.Application, new List<NetEventsEventArgs>());
            linker.Response += (s, e) => responses.Add(e);
            QuoteTick quote = null;
            HistoryQuoteEventArgs history = null;
            string pushed = null;
            linker.Quote += (s, e) => quote = e.Quote;
            linker.HistoryQuoteReceive += (s, e) => history = e;
            linker.QuoteControl += (s, e) => pushed = e.Content.Text;
            var request = NetLinkerFunction.BuildRecordSet(RequestItemsType.RequestByExchangeSecCode, "9", "SH", "600000");
            linker.Connect();
            // Before Login both requests return false and give no response: the list below starts
            // with the login's 4.
            Assert.False(linker.RequestData(9, request));
            Assert.False(linker.RequestApp(9, request));
            linker.Login("user", "secret", "1.0");

            Assert.True(linker.RequestData(9, request));
            Assert.True(linker.RequestApp(10, request));
            Assert.Equal(new[] { 4, 9, 10 }, responses.Select(r => r.FunctionCode));
            // RequestApp's response carries the very RecordSet instance passed in.
            Assert.Same(request, responses[2].RecordSet);

            Rows rows = new RowsClass();
            rows.Add(NetLinkerFunction.BuildRow(RequestItemsType.RequestHisQuoteTick, "SH", "600000", "1"));
            // The Quote event's tick has FunctionCode 20, and its first row's item 1 is the
            // security code.
            linker.RequestQuoteData(20, rows);
            Assert.Equal(20, quote.FunctionCode);
            Assert.Equal("600000", quote.Rows[0].Items[1].Value);
            linker.RequestHisQuoteData(rows);
            // Only the first Length bytes of Data are the history request text.
            Assert.Equal("ExchangeId=SH;GoodsCode=600000;Type=1;", Encoding.UTF8.GetString(history.Data, 0, history.Length));

            using (var peer = server.AcceptTcpClient())
            {
                // Accepting takes the linker's connection from the backlog; the 12 bytes "halt
                // 600000\n" raise QuoteControl with the line minus its newline.
                peer.GetStream().Write(Encoding.UTF8.GetBytes("halt 600000\n"), 0, 12);
                Helpers.WaitFor(() => pushed == "halt 600000");

                linker.Close();
                Assert.False(linker.Enabled);
                peer.ReceiveTimeout = 5000;
                // A 0-byte read means the linker closed its end; the 5 s timeout turns a missing
                // close into an exception instead of a hang.
                Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
            }
            server.Stop();
        }
    }
}
