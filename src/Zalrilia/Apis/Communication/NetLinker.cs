/*
 * Wraps a COM trading client session in a Component and turns its callbacks into .NET events.
 * Connect registers the ServerList hosts and opens a session, and the client's status callback
 * EpmTrader_ErrorMsg then drives the link. On Connected, links either report Enabled at once or
 * send a login or validation packet, and ValidateSuccess or a logon response sets Enabled. Request
 * methods only send while Enabled, and most of them start a 180-second package timer; any response
 * or quote stops it, and if it fires it resends the login or validation packet. ServerLosed and
 * ValidateFailed schedule a 5-second retry, and Close logs out the client link before disposing
 * the session and timers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Timers;
using Zalrilia.Apis.Data;
using Zalrilia.Diagnostics;
using EPMTradeLib;
using FileLog = Zalrilia.Diagnostics.AddinConsole.FileLog;
using Function = Zalrilia.Apis.Communication.AppFunctionCode;

namespace Zalrilia.Apis.Communication {
    public partial class NetLinker : Component {
        /// <summary>
        /// Id is compared with this value to choose client-link behaviour: no package timer, and a
        /// login packet instead of a validation packet.
        /// </summary>
        private const int Application = (int)ServerType.Application;

        /// <summary>
        /// (3分)链路协议的诊断定时时间
        /// </summary>
        private const int connectTimerInterval = 180000;

        /// <summary>
        /// 接收包
        /// </summary>
        private Timer receivePackageTimer;

        /// <summary>
        /// These objects are keys into Component.Events. They are static, so every instance shares
        /// them, but each instance keeps its own handler list.
        /// </summary>
        private static object response = new object();
        private static object netEvents = new object();
        private static object quote = new object();
        private static object historyQuoteResponse = new object();
        private static object quoteControl = new object();
        /// <summary>
        /// Static, so the flag is shared by all NetLinker instances. While it is true, a Connected
        /// status on the Application link resends the stored login instead of reporting Enabled.
        /// </summary>
        private static bool applicotionLogOn = false;
        /// <summary>
        /// Logon record built with relogin set to 1. SendNetLinkerEnablePacket resends it on
        /// reconnects, and Close sends it with the logout.
        /// </summary>
        private RecordSet m_Credential;
        /// <summary>
        /// Retry timer for lost or failed links. TimeoutReConnection creates it on first use, and
        /// StopPackageTimer also stops it.
        /// </summary>
        private Timer TimeOut;
        private string userName = "";
        private string userPassword = "";
        private string version = "";
        /// <summary>
        /// Holds the password requested by ModifyPassword until SetNewPassWord copies it into
        /// userPassword.
        /// </summary>
        private string newpassword = "";
        private EPMTradeAPIClass epmTrader;
        private ServerInfo currentServerInfo;
        /// <summary>
        /// Set only when an Enabled network event is raised. It stays null if the remote IP and
        /// port match no ServerList entry.
        /// </summary>
        private ServerInfo m_ConnectedEndPoint;
        private Collection<ServerInfo> m_ServerList = new Collection<ServerInfo>();
        /// <summary>
        /// AddHost overwrites this for every server, so the ServerType of the last entry in
        /// ServerList decides the link's Id.
        /// </summary>
        private int m_Id;
        /// <summary>
        /// Every request method checks this flag. ValidateSuccess and a logon response set it; a
        /// Disabled event and Dispose clear it.
        /// </summary>
        private bool m_Enabled;
        private string m_checkCode;

        public static bool ApplicotionLogOn {
            get {
                return applicotionLogOn;
            }
            set {
                applicotionLogOn = value;
            }
        }

        /// <summary>
        /// 获取一个System.Collections.Collection,包含了当前链路提供连接的所有服务器的列表.
        /// </summary>
        public Collection<ServerInfo> ServerList {
            get {
                return m_ServerList;
            }
        }

        /// <summary>
        /// 获取与当前链路连接的服务器。
        /// </summary>
        public ServerInfo ConnectedEndPoint {
            get {
                return m_ConnectedEndPoint;
            }
        }

        public int Id {
            get {
                return m_Id;
            }
        }
        /// <summary>
        /// 获取当前链路的可用状态。
        /// </summary>
        public bool Enabled {
            get {
                return m_Enabled;
            }
        }

        public string CheckCode {
            get {
                return m_checkCode;
            }
            set {
                m_checkCode = value;
            }
        }

        #region 事件
        /// <summary>
        /// 发生在链路收到应答包或推送包.
        /// </summary>
        public event EventHandler<ResponseEventArgs> Response {
            add {
                Events.AddHandler(response, value);
            }
            remove {
                Events.RemoveHandler(response, value);
            }
        }
        /// <summary>
        /// 发生在链路的网络状态发生变化时.
        /// </summary>
        public event EventHandler<NetEventsEventArgs> NetEvents {
            add {
                Events.AddHandler(netEvents, value);
            }
            remove {
                Events.RemoveHandler(netEvents, value);
            }
        }

        public event EventHandler<QuoteTickEventArgs> Quote {
            add {
                Events.AddHandler(quote, value);
            }
            remove {
                Events.RemoveHandler(quote, value);
            }
        }

        public event EventHandler<HistoryQuoteEventArgs> HistoryQuoteReceive {
            add {
                Events.AddHandler(historyQuoteResponse, value);
            }
            remove {
                Events.RemoveHandler(historyQuoteResponse, value);
            }
        }
        public event EventHandler<QuoteControlEventArgs> QuoteControl {
            add {
                Events.AddHandler(quoteControl, value);
            }
            remove {
                Events.RemoveHandler(quoteControl, value);
            }
        }
        #endregion

        /// <summary>
        /// Reads and writes the proxy settings directly on the COM client.
        /// </summary>
        public MiProxyAttribute Proxy {
            get {
                return epmTrader.MiProxyAttribute;
            }
            set {
                epmTrader.MiProxyAttribute = value;
            }
        }

        public NetLinker() {
            InitLinker();
        }

        /// <summary>
        /// Auto-reconnect is turned off before logging out, so the client does not reconnect after
        /// the session closes. Retry is cleared first, so timer callbacks that run during teardown
        /// send nothing. A failed logout is only logged, and Dispose(true) still closes the session
        /// and both timers.
        /// </summary>
        public void Close() {
            ConnectServerInfo info = new ConnectServerInfoClass();
            info.AllowAutoReconnect = false;
            info.ReconnectCount = 2;
            epmTrader.ConnectServerInfo = info;
            if (Id == Application) { //客户端.
                try {
                    Retry = false;
                    epmTrader.Logout((int)Function.LoginOff, m_Credential);//2客户端发送登出包断开服务器的时候要发2.
                    FileLog.Write(Id + " 链路 用户退出登录.");
                } catch (Exception ex) {
                    FileLog.Write(ex);
                }
            }
            Dispose(true);
        }

        /// <summary>
        /// 开始与服务器连接
        /// </summary>
        public void Connect() {
            // Returns silently when there is no client. It throws InvalidOperationException when
            // ServerList is empty; this check runs after ClearHost has already run.
            if (epmTrader == null) {
                return;
            }
            // Clearing the hosts first keeps repeated Connect calls, such as the reconnect in
            // ConnectTimer_Elapsed, from adding the same servers twice.
            epmTrader.ClearHost();
            if (ServerList == null || ServerList.Count == 0) {
                throw new InvalidOperationException("请先设置准备连接的服务器列表[ServerList].");
            }
            AddHost();
            // A session that fails to open is reported as Disabled at once. A successful
            // connection is reported later through the Connected status callback.
            if (!epmTrader.CreateSession()) {
                ResponseNetEvents(NetEventType.Disabled);
            }
        }

        /// <summary>
        /// Servers at the Main level are registered as primary hosts and all others as backups, in
        /// list order. Throws when the list is empty.
        /// </summary>
        private void AddHost() {
            if (ServerList.Count == 0) {
                throw new ArgumentNullException("没有设置链路地址");
            }
            foreach (ServerInfo server in ServerList) {
                m_Id = (int) server.ServerType;
                if (server.Level == ServerLevel.Main) {
                    epmTrader.AddHost(server.Address, server.Port);
                } else {
                    epmTrader.AddBakHost(server.Address, server.Port);
                }
            }
        }

        /// <summary>
        /// Gates SendNetLinkerEnablePacket. While false, neither the timers nor the Connected
        /// callback send a login or validation packet. Close sets it to false.
        /// </summary>
        public bool Retry {
            get;
            set;
        }
        /// <summary>
        /// 发送验证包
        /// </summary>
        private void SendNetLinkerEnablePacket() {
            StopConnectTimer();
            if (Retry) {
                if (Id == Application || Id == (int)ServerType.Password) {
                    Login(m_Credential);
                } else {
                    FileLog.Write(string.Empty + Id + " 发送验证");
                    StartPackageTimer();
                    RequestCheck(CheckCode);
                }
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="version"></param>
        public void Login(string userName, string password, string version) {
            // Needs ConnectedEndPoint because its address and port go into the logon record. Two
            // records are built: one with relogin 0, sent now, and one with relogin 1, kept in
            // m_Credential for reconnects.
            if (ConnectedEndPoint == null) {
                return;
            }
            RecordSet rs = SetLoginParam(userName, password, version, false);
            m_Credential = SetLoginParam(userName, password, version, true);
            Login(rs);
            this.userName = userName;
            userPassword = password;
            this.version = version;
            StartConnectTimer();
        }

        private RecordSet SetLoginParam(string userName, string password, string version, bool relogin) {
            int functioncode = (int)Function.LogOn;
            int reloginValue = 0;
            if (relogin) {
                reloginValue = 1;
            }
            var items = RequestItemsType.RequestLogOnItems;
            // Field order is function code, user name, password, version, address, port, relogin.
            // For example, port 9000 with relogin true adds "9000" and "1".
            return NetLinkerFunction.BuildRecordSet(items, new string[] { functioncode.ToString(), userName, password, version, ConnectedEndPoint.Address, ConnectedEndPoint.Port.ToString(), reloginValue.ToString() });
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="rs"></param>
        private void Login(RecordSet rs) {
            // A false return or an exception from the client is only logged. The caller cannot
            // tell whether the packet was sent.
            if (rs == null || rs.Items.Count == 0) {
                return;
            }
            try {
                if ( !epmTrader.Login((int)Function.LogOn, rs)) {
                    FileLog.Write(EntryType.Error, "发送登陆包异常");
                    return;
                }
            } catch (Exception ex) {
                FileLog.Write(ex);
                return;
            }
            FileLog.Write("发送登陆包");
        }
        /// <summary>
        /// 判断是不是原始密码。
        /// </summary>
        /// <param name="old"></param>
        /// <returns></returns>
        public bool IsPassWord(string old) {
            // Returns true exactly when old equals the password stored by Login or SetNewPassWord,
            // including when both are empty.
            bool isOriginal = false;
            if (userPassword == "") {
                isOriginal = false;
            }
            if (old == userPassword) {
                isOriginal = true;
            }
            return isOriginal;
        }


        /// <summary>
        /// Sends the request through RequestData, so nothing is sent unless the link is Enabled.
        /// The new password is kept aside and takes effect only when SetNewPassWord is called.
        /// </summary>
        public void ModifyPassword(string userName, string oldPassword, string newPassword) {
            int functioncode = (int)Function.ModifyPassword;
            var items = RequestItemsType.RequestModifyPassword;
            RecordSet rs = NetLinkerFunction.BuildRecordSet(items, new string[] { functioncode.ToString(), userName, oldPassword, newPassword });
            newpassword = newPassword;
            RequestData(functioncode, rs);
        }
        /// <summary>
        /// 实际上是修改登录的时候的密码，为的是，修改完密码的时候，使用新密码登录
        /// </summary>
        public void SetNewPassWord() {
            // Rebuilds the relogin record, so later reconnects log in with the new password. This
            // needs ConnectedEndPoint to be non-null, because SetLoginParam reads it.
            userPassword = newpassword;
            m_Credential = SetLoginParam(userName, userPassword, version, true);
        }

        /// <summary>
        /// 请求验证
        /// </summary>
        private void RequestCheck(string checks) {
            if (string.IsNullOrEmpty(checks)) {
                return;
            }
            try {
                // Only a COMException is caught and logged; any other exception reaches the
                // caller.
                epmTrader.ProxyLogin((int)LinkerCheckFunctionCode.ValidateServer, checks);
            } catch ( COMException ex ) {
                FileLog.Write(ex);
            }
        }

        /// <summary>
        /// 请求数据
        /// </summary>
        /// <param name="mf"></param>
        /// <param name="rs">打包数据</param>
        /// <returns></returns>
        public bool RequestApp(int mf, RecordSet rs) {
            // Unlike RequestData, this sends through Request2 and does not start the package
            // timer. It returns false for an empty record, a disabled link or a COM error.
            if (rs == null || rs.Items.Count == 0) {
                return false;
            }
            if (!Enabled) {
                return false;
            }
            try {
                return epmTrader.Request2(mf, rs);
            } catch (COMException exception) {
                FileLog.Write(exception);
            }
            return false;
        }

        /// <summary>
        /// 请求数据
        /// </summary>
        /// <param name="mf"></param>
        /// <param name="rs">打包数据</param>
        /// <returns></returns>
        public bool RequestData(int mf, RecordSet rs) {
            if (rs == null || rs.Items.Count == 0) {
                return false;
            }
            if (!Enabled) {
                return false;
            }
            // The timer starts before sending, so if no reply arrives within 180 seconds the
            // validation or login packet is resent.
            StartPackageTimer();
            try {
                return epmTrader.Request(mf, rs);
            } catch (COMException exception) {
                FileLog.Write(exception);
            }
            return false;
        }

        public void RequestHisQuoteData(Rows row) {
            if (!Enabled) {
                return;
            }
            if (row == null || row.Count == 0) {
                return;
            }
            StartPackageTimer();
            try {
                epmTrader.RequestHisQuote(row);
            } catch (COMException exception) {
                FileLog.Write(exception);
            }
        }

        public void RequestQuoteData(int mf, Rows rows) {
            if (!Enabled) {
                return;
            }
            // Only null is rejected here; an empty Rows is still sent.
            if (rows == null) {
                return;
            }
            StartPackageTimer();
            try {
                // The function code is cast to short for the quote call.
                epmTrader.RequestQuote((short) mf, rows);
            } catch (COMException exception) {
                FileLog.Write(exception);
            }
        }

        public void RequestForecast(int functioncode, byte[] param) {
            if (!Enabled) {
                return;
            }
            StartPackageTimer();
        }

        /// <summary>
        /// Applies only to links other than Application and Password. It tears the link down and
        /// reconnects it, and any exception raised while doing so is reported as ConnectTimeout.
        /// </summary>
        private void ConnectTimer_Elapsed(object sender, ElapsedEventArgs e) {
            if (Id != Application && Id != (int)ServerType.Password) {
                FileLog.Write(Id + " 超时反应 自动断开重连.");
                try {
                    StopConnectTimer();
                    Close();
                    AddHost();
                    Connect();
                } catch {
                    ResponseNetEvents(NetEventType.ConnectTimeout);
                }
            }
        }

        /// <summary>
        /// 开始连接定时器
        /// </summary>
        private void StartConnectTimer() {
        }
        /// <summary>
        /// 停止连接定时器
        /// </summary>
        private void StopConnectTimer() {
        }

        /// <summary>
        /// Disabled clears m_Enabled and reports the main server. Enabled does not set m_Enabled
        /// itself: it resends the login on the Application link when credentials exist, then looks
        /// up the server by remote IP and port. Subscribers may receive a null ServerInfo.
        /// </summary>
        private void ResponseNetEvents(NetEventType code) {
            if (code == NetEventType.Disabled) {
                m_Enabled = false;
                currentServerInfo = GetMainServer();
            }
            if (code == NetEventType.Enabled) {
                if (Id == Application && m_Credential != null) {
                    SendNetLinkerEnablePacket();
                }
                currentServerInfo = GetServerInfoByAddress(epmTrader.RemoteIP, epmTrader.RemotePort);
                m_ConnectedEndPoint = currentServerInfo;
            }

            if (Events[netEvents] != null) {
                ((EventHandler<NetEventsEventArgs>)Events[netEvents])(this, new NetEventsEventArgs(currentServerInfo, (int)code));
            }
        }

        /// <summary>
        /// A single entry is returned whatever its level. Otherwise the first Main server is
        /// returned, or else the first entry. For example, [backup A, main B] gives B, [backup A,
        /// backup C] gives A, and an empty list gives null.
        /// </summary>
        private ServerInfo GetMainServer() {
            ServerInfo mainServerInfo = null;
            foreach (ServerInfo info in ServerList) {
                if (ServerList.Count == 1) {
                    mainServerInfo = info;
                } else if (info.Level == ServerLevel.Main) {
                    mainServerInfo = info;
                    break;
                } else if (mainServerInfo == null) {
                    mainServerInfo = info;
                }
            }
            return mainServerInfo;
        }

        /// <summary>
        /// Matches address and port exactly and returns null when no entry matches.
        /// </summary>
        private ServerInfo GetServerInfoByAddress(string address, short port) {
            ServerInfo si = null;
            foreach (ServerInfo info in ServerList) {
                if (info.Address == address && info.Port == port) {
                    si = info;
                    break;
                }
            }
            return si;
        }

        /// <summary>
        /// 推送超时定时器
        /// </summary>
        private void StartPackageTimer()
        {
            if (Id == Application || Id == (int)ServerType.Password) {
                return;
            }
            if (receivePackageTimer == null) {
                receivePackageTimer = new Timer();
                receivePackageTimer.Interval = connectTimerInterval;
                receivePackageTimer.Elapsed += new ElapsedEventHandler(receivePackageTimer_Elapsed);
            }
            // The timer is started only when it is not already running, so later requests do not
            // push the deadline back. A request at 0 s and another at 100 s still fire it at 180
            // s. StopPackageTimer also cancels a pending 5-second retry.
            if (!receivePackageTimer.Enabled) {
                StopPackageTimer();
                receivePackageTimer.Start();
            }
        }

        /// <summary>
        /// AutoReset is left at its default of true, so the timer keeps firing every 180 seconds
        /// until a response stops it. It runs on a thread-pool thread, so exceptions only go to the
        /// console.
        /// </summary>
        void receivePackageTimer_Elapsed(object sender, ElapsedEventArgs e) {
            try {
                SendNetLinkerEnablePacket();
            } catch (Exception ex) {
                Console.WriteLine("收数据包超时" + ex);
            }
        }

        /// <summary>
        /// 停止接收定时器
        /// </summary>
        private void StopPackageTimer() {
            if (receivePackageTimer == null) {
                return;
            }
            if (receivePackageTimer.Enabled) {
                receivePackageTimer.Enabled = false;
                receivePackageTimer.Stop();
            }
            // Stopping the retry timer here means any response or quote also cancels a pending
            // reconnect retry.
            if (TimeOut != null && TimeOut.Enabled) {
                TimeOut.Stop();
            }
        }

        #region 事件方法
        /// <summary>
        /// 错误事件
        /// </summary>
        /// <param name="lFunCode"></param>
        /// <param name="pRs"></param>
        private void EpmTrader_ErrorMsg(int lFunCode, RecordSet pRs) {
            // The client reports connection and validation states through this error callback; the
            // function code is cast to NetLinkerStatus. Codes without a case are ignored.
            NetLinkerStatus status = (NetLinkerStatus)lFunCode;
            switch (status) {
                case NetLinkerStatus.Connected: {
                        FileLog.Write(Id + " 链路 连接成功.");
                        if (Id == Application && !ApplicotionLogOn) { //客户端发送登录包在登陆窗口登录发送相应的数据，返回消息，这里只是确定网络上已经连接
                            ResponseNetEvents(NetEventType.Enabled);
                        } else if (Id == (int)ServerType.Password) {
                            ResponseNetEvents(NetEventType.Enabled);
                        } else {
                            SendNetLinkerEnablePacket();//客户端不走这里
                        }
                        break;
                    }
                case NetLinkerStatus.Disconnect: {
                        FileLog.Write(Id + " 链路 断开.");
                        ResponseNetEvents(NetEventType.Disabled);
                        break;
                    }
                case NetLinkerStatus.ServerLosed: {
                        FileLog.Write(Id + " 链路 和服务器失去联系.");
                        ResponseNetEvents(NetEventType.Disabled);
                        // The link is marked Disabled first, and then one retry of the login or
                        // validation packet is scheduled for 5 seconds later.
                        TimeoutReConnection();
                        break;
                    }
                case NetLinkerStatus.UserAlreadyLogOn: {
                        FileLog.Write(Id + " 链路 用户已经登录.");
                        ResponseNetEvents(NetEventType.UserLogOn);
                        break;
                    }
                case NetLinkerStatus.UserLosed: {
                        FileLog.Write(Id + " 链路 和用户失去联系.");
                        ResponseNetEvents(NetEventType.Disabled);
                        break;
                    }
                case NetLinkerStatus.ValidateSuccess: {
                        // Validation answered, so the watchdog is stopped before the link is
                        // marked usable and Enabled is raised.
                        StopPackageTimer();
                        FileLog.Write(Id + " 链路 验证成功.");
                        m_Enabled = true;
                        ResponseNetEvents(NetEventType.Enabled);
                        break;
                    }
                case NetLinkerStatus.ValidateFailed: {
                        StopPackageTimer();
                        FileLog.Write(Id + " 链路 验证不成功.");
                        ResponseNetEvents(NetEventType.Disabled);
                        TimeoutReConnection();
                        break;
                    }
            }
        }
        private void TimeoutReConnection() {
            if (TimeOut == null) {
                // The retry interval is 5000 ms.
                TimeOut = new Timer(5000);
                TimeOut.Elapsed += new ElapsedEventHandler(TimeOutElapsed);
            }
            TimeOut.Enabled = true;
        }

        /// <summary>
        /// 超时重连
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TimeOutElapsed(object sender, ElapsedEventArgs e) {
            // The handler disables the timer before resending, so each TimeoutReConnection call
            // gives a single retry even though AutoReset is true.
            TimeOut.Enabled = false;
            SendNetLinkerEnablePacket();
        }

        private void EpmTrader_HistoryQuote2(object aryData, int lSize) {
            StopPackageTimer();
            // The raw data is cast to byte[]. Unlike EpmTrader_Quote2, exceptions from handlers
            // are not caught here.
            if (Events[historyQuoteResponse] != null) {
                ((EventHandler<HistoryQuoteEventArgs>)Events[historyQuoteResponse])(this, new HistoryQuoteEventArgs((byte[])aryData, lSize));
            }
        }

        private void EpmTrader_Quote2(QuoteTick pRs) {
            StopPackageTimer();
            if (Events[quote] != null) {
                try {
                    ((EventHandler<QuoteTickEventArgs>)Events[quote])(this, new QuoteTickEventArgs(pRs));
                } catch (Exception ex) {
                    FileLog.Write(ex);
                }
            }
        }

        private void EpmTrader_Response(int lFunCode, RecordSet pRs) {
            StopPackageTimer();
            // A logon response on the Application or Password link marks it Enabled, but no
            // Enabled network event is raised here. Every response, whatever its code, is then
            // passed to Response subscribers.
            if (Id == Application && lFunCode == (int)Function.LogOn) {
                m_Enabled = true;
                FileLog.Write(Id + " 链路 返回登陆包.");
            }
            if (Id == (int)ServerType.Password && lFunCode == (int)Function.LogOn) {
                m_Enabled = true;
                FileLog.Write(Id + " 链路 成功登录密码修改服务.");
            }
            if (Events[response] != null) {
                ((EventHandler<ResponseEventArgs>)Events[response])(this, new ResponseEventArgs(lFunCode, pRs));
            }
        }

        /// <summary>
        /// This callback does not stop the package timer.
        /// </summary>
        private void EpmTrader_HQControlMsg(ArraryGoodsInfo pRs) {
            if (Events[quoteControl] != null) {
                ((EventHandler<QuoteControlEventArgs>)Events[quoteControl])(this, new QuoteControlEventArgs(pRs));
            }
       }
        #endregion

        protected override void Dispose(bool disposing) {
            // The COM session is closed only when disposing. The enabled flag is cleared and both
            // timers are closed on either path.
            if (disposing) {
                if (epmTrader != null) {
                    epmTrader.CloseSession();
                    FileLog.Write(Id + " 链路 断开会话.");
                }
            }
            m_Enabled = false;
            if (TimeOut != null) {
                TimeOut.Close();
            }
            if (receivePackageTimer != null) {
                receivePackageTimer.Close();
            }
            base.Dispose(disposing);
        }
    }
}
