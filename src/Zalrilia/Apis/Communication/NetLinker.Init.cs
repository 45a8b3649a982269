/*
 * Builds the trade API client and subscribes this partial class's handlers to its five events, so
 * error, response, quote, history and control messages all reach the link.
 */
using EPMTradeLib;

namespace Zalrilia.Apis.Communication {
    public partial class NetLinker {
        /// <summary>
        /// 创建交易接口并挂接它的事件.
        /// </summary>
        private void InitLinker() {
            epmTrader = new EPMTradeAPIClass();
            epmTrader.ErrorMsg += new ErrorMsgEventHandler(EpmTrader_ErrorMsg);
            epmTrader.Response += new ResponseEventHandler(EpmTrader_Response);
            epmTrader.Quote2 += new Quote2EventHandler(EpmTrader_Quote2);
            epmTrader.HistoryQuote2 += new HistoryQuote2EventHandler(EpmTrader_HistoryQuote2);
            epmTrader.HQControlMsg += new HQControlMsgEventHandler(EpmTrader_HQControlMsg);
        }
    }
}
