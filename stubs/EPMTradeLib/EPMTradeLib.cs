// Stand-in for EPMTradeLib, the COM client of the quote/trading server (neither can be had here).
// Only the members the library calls. It lets the link run: CreateSession opens a TCP connection to
// the first host that answers (main hosts first, then backups) and raises ErrorMsg 100 (connected);
// Login, Request and Request2 answer through Response with the request's record set; ProxyLogin
// answers ErrorMsg 198 (validated); RequestQuote answers Quote2 and RequestHisQuote HistoryQuote2;
// each line the server sends is pushed as HQControlMsg.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EPMTradeLib {
    public enum EnumDataItemType { String, Number, Numeric }

    public interface Item {
        string Key { get; set; }
        string Value { get; set; }
        EnumDataItemType Type { get; set; }
    }

    public class ItemClass : Item {
        public string Key { get; set; }
        public string Value { get; set; }
        public EnumDataItemType Type { get; set; }
    }

    public interface Items {
        int Count { get; }
        Item this[int index] { get; }
        void Add(Item item);
        void AddItem(string key, string value, EnumDataItemType type);
    }

    public class ItemsClass : Items {
        private readonly List<Item> m_items = new List<Item>();
        public int Count { get { return m_items.Count; } }
        public Item this[int index] { get { return m_items[index]; } }
        public void Add(Item item) { m_items.Add(item); }
        public void AddItem(string key, string value, EnumDataItemType type) {
            m_items.Add(new ItemClass { Key = key, Value = value, Type = type });
        }
    }

    public interface RecordSet {
        Items Items { get; }
        void SetItems(Items items);
    }

    public class RecordSetClass : RecordSet {
        public Items Items { get; private set; }
        public RecordSetClass() { Items = new ItemsClass(); }
        public void SetItems(Items items) { Items = items; }
    }

    public interface Row {
        string ID { get; set; }
        Items Items { get; }
        void SetItems(Items items);
    }

    public class RowClass : Row {
        public string ID { get; set; }
        public Items Items { get; private set; }
        public RowClass() { Items = new ItemsClass(); }
        public void SetItems(Items items) { Items = items; }
    }

    public interface Rows {
        int Count { get; }
        Row this[int index] { get; }
        void Add(Row row);
    }

    public class RowsClass : Rows {
        private readonly List<Row> m_rows = new List<Row>();
        public int Count { get { return m_rows.Count; } }
        public Row this[int index] { get { return m_rows[index]; } }
        public void Add(Row row) { m_rows.Add(row); }
    }

    /// <summary>A quote answered for the rows of a RequestQuote.</summary>
    public class QuoteTick {
        public short FunctionCode { get; private set; }
        public Rows Rows { get; private set; }
        public QuoteTick(short functionCode, Rows rows) { FunctionCode = functionCode; Rows = rows; }
    }

    /// <summary>A control message pushed by the server: one line it sent.</summary>
    public class ArraryGoodsInfo {
        public string Text { get; private set; }
        public ArraryGoodsInfo(string text) { Text = text; }
    }

    public class MiProxyAttribute {
    }

    public interface ConnectServerInfo {
        bool AllowAutoReconnect { get; set; }
        int ReconnectCount { get; set; }
    }

    public class ConnectServerInfoClass : ConnectServerInfo {
        public bool AllowAutoReconnect { get; set; }
        public int ReconnectCount { get; set; }
    }

    public delegate void ErrorMsgEventHandler(int lFunCode, RecordSet pRs);
    public delegate void ResponseEventHandler(int lFunCode, RecordSet pRs);
    public delegate void Quote2EventHandler(QuoteTick pRs);
    public delegate void HistoryQuote2EventHandler(object aryData, int lSize);
    public delegate void HQControlMsgEventHandler(ArraryGoodsInfo pRs);

    public class EPMTradeAPIClass {
        private const int Connected = 100;
        private const int Disconnect = -1;
        private const int ValidateSuccess = 198;

        public event ErrorMsgEventHandler ErrorMsg;
        public event ResponseEventHandler Response;
        public event Quote2EventHandler Quote2;
        public event HistoryQuote2EventHandler HistoryQuote2;
        public event HQControlMsgEventHandler HQControlMsg;

        private readonly List<KeyValuePair<string, short>> m_hosts = new List<KeyValuePair<string, short>>();
        private readonly List<KeyValuePair<string, short>> m_bakHosts = new List<KeyValuePair<string, short>>();
        private TcpClient m_client;

        public MiProxyAttribute MiProxyAttribute { get; set; }
        public ConnectServerInfo ConnectServerInfo { get; set; }
        public string RemoteIP { get; private set; }
        public short RemotePort { get; private set; }

        public void ClearHost() {
            m_hosts.Clear();
            m_bakHosts.Clear();
        }

        public void AddHost(string address, short port) {
            m_hosts.Add(new KeyValuePair<string, short>(address, port));
        }

        public void AddBakHost(string address, short port) {
            m_bakHosts.Add(new KeyValuePair<string, short>(address, port));
        }

        public bool CreateSession() {
            CloseSession();
            var hosts = new List<KeyValuePair<string, short>>(m_hosts);
            hosts.AddRange(m_bakHosts);
            foreach (var host in hosts) {
                var client = new TcpClient();
                try {
                    if (!client.ConnectAsync(host.Key, host.Value).Wait(3000)) {
                        client.Close();
                        continue;
                    }
                } catch (Exception) {
                    client.Close();
                    continue;
                }
                m_client = client;
                RemoteIP = host.Key;
                RemotePort = host.Value;
                var reader = new Thread(() => ReadLines(client));
                reader.IsBackground = true;
                reader.Start();
                if (ErrorMsg != null) {
                    ErrorMsg(Connected, null);
                }
                return true;
            }
            return false;
        }

        public void CloseSession() {
            TcpClient client = m_client;
            m_client = null;
            if (client != null) {
                client.Close();
            }
        }

        public bool Login(int functionCode, RecordSet rs) {
            return Answer(functionCode, rs);
        }

        public void Logout(int type, RecordSet rs) {
        }

        public bool Request(int functionCode, RecordSet rs) {
            return Answer(functionCode, rs);
        }

        public bool Request2(int functionCode, RecordSet rs) {
            return Answer(functionCode, rs);
        }

        public void ProxyLogin(int functionCode, string checkCode) {
            if (m_client != null && ErrorMsg != null) {
                ErrorMsg(ValidateSuccess, null);
            }
        }

        public void RequestQuote(short functionCode, Rows rows) {
            if (m_client != null && Quote2 != null) {
                Quote2(new QuoteTick(functionCode, rows));
            }
        }

        // The history answered is the requested rows' items, "key=value" joined by ';'.
        public void RequestHisQuote(Rows rows) {
            if (m_client == null || HistoryQuote2 == null) {
                return;
            }
            var text = new StringBuilder();
            for (int r = 0; r < rows.Count; r++) {
                for (int i = 0; i < rows[r].Items.Count; i++) {
                    text.Append(rows[r].Items[i].Key).Append('=').Append(rows[r].Items[i].Value).Append(';');
                }
            }
            byte[] data = Encoding.UTF8.GetBytes(text.ToString());
            HistoryQuote2(data, data.Length);
        }

        private bool Answer(int functionCode, RecordSet rs) {
            if (m_client == null) {
                return false;
            }
            if (Response != null) {
                Response(functionCode, rs);
            }
            return true;
        }

        private void ReadLines(TcpClient client) {
            try {
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null) {
                    if (HQControlMsg != null) {
                        HQControlMsg(new ArraryGoodsInfo(line));
                    }
                }
            } catch (Exception) {
            }
            if (m_client == client) {
                m_client = null;
                if (ErrorMsg != null) {
                    ErrorMsg(Disconnect, null);
                }
            }
        }
    }
}
