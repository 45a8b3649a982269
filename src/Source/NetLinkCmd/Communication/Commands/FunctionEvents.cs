/*
 * Turns an ordered key-to-type map plus positional string values into the library's RecordSet or
 * Row request objects. It also defines the EventArgs types that carry quote content, ticks, raw
 * history bytes and server responses. Both builders pair the map's entries with the values by
 * position, following the dictionary's enumeration order. The layouts in RequestItemsType are
 * meant to be passed in as the map.
 */
using System;
using System.Collections.Generic;
using EPMTradeLib;
using Zalrilia.Diagnostics.AddinConsole;

namespace Zalrilia.Apis.Communication
{
    /// <summary>
    /// 定义一个静态的类，方便用来构建来自各业务的数据请求结构对象RecordSet以发送到行情服务器端。其构建过程中所需的 Key与键值类型通过参数传入
    /// </summary>
    public static class NetLinkerFunction
    {
        /// <summary>
        /// Shared counter behind each built row's ID. It grows with every BuildRow call that
        /// reaches the ID step and is never reset here, so IDs keep rising across calls.
        /// </summary>
        private static int nRowID = 0;
        /// <summary>
        /// Pairs the i-th entry with the i-th value. With three keys and two values, only the first
        /// two keys are added; with two keys and three values, the third value is ignored. A null
        /// value is replaced by an empty string, and that empty string is also written back into
        /// the caller's array.
        /// </summary>
        public static RecordSet BuildRecordSet(Dictionary<string, EnumDataItemType> packtype, params string[] values)
        {
            RecordSet recordset = new RecordSetClass();
            Items items = new ItemsClass();
            int nCnt = 0;
            int nLen = values.Length;
            foreach (KeyValuePair<string, EnumDataItemType> recordset_element in packtype)
            {
                if (nCnt >= nLen) break;
                if (values[nCnt] == null) values[nCnt] = "";
                items.AddItem(recordset_element.Key, values[nCnt], recordset_element.Value);
                nCnt++;
            }
            recordset.SetItems(items);
            return recordset;
        }

        /// <summary>
        /// Uses the same pairing as BuildRecordSet, but builds each Item explicitly and stamps the
        /// row with the next counter value. Any exception is logged and null is returned, so
        /// callers must check for null.
        /// </summary>
        public static Row BuildRow(Dictionary<string, EnumDataItemType> packtype, params string[] values)
        {
            try
            {
                Row row = new RowClass();
                Items items = new ItemsClass();
                int nCnt = 0;
                int nLen = values.Length;
                foreach (KeyValuePair<string, EnumDataItemType> row_element in packtype)
                {
                    if (nCnt >= nLen) break;
                    if (values[nCnt] == null) values[nCnt] = "";
                    Item newitem = new ItemClass();
                    newitem.Key = row_element.Key;
                    newitem.Value = values[nCnt];
                    newitem.Type = row_element.Value;
                    items.Add(newitem);
                    nCnt++;
                }
                // Post-increment: the first row gets ID "0" and the counter moves to 1.
                row.ID = Convert.ToString(nRowID++);
                row.SetItems(items);
                return row;
            }
            catch (System.Runtime.InteropServices.COMException ex) { FileLog.Write(ex); }
            catch (Exception ex) { FileLog.Write(ex); }
            return null;
        }
    }

    public class QuoteControlEventArgs : EventArgs
    {
        private ArraryGoodsInfo m_Content;
        public ArraryGoodsInfo Content
        {
            get { return m_Content; }
        }
        public QuoteControlEventArgs(ArraryGoodsInfo content)
        {
            m_Content = content;
        }
    }

    public class QuoteTickEventArgs : EventArgs
    {
        private QuoteTick m_Quote;
        public QuoteTick Quote
        {
            get { return m_Quote; }
            // Unlike the other payloads here, the tick can be replaced after construction.
            set { m_Quote = value; }
        }
        public QuoteTickEventArgs(QuoteTick quote)
        {
            m_Quote = quote;
        }
    }

    public class HistoryQuoteEventArgs : EventArgs
    {
        private byte[] m_data;
        private int m_length;
        /// <summary>
        /// 原数据
        /// </summary>
        public byte[] Data
        {
            get { return m_data; }
        }
        public int Length
        {
            get { return m_length; }
            set { m_length = value; }
        }
        /// <summary>
        /// Length is stored apart from Data, so it can describe fewer bytes than the array holds;
        /// nothing here checks that the two agree.
        /// </summary>
        public HistoryQuoteEventArgs(byte[] data, int length)
        {
            m_data = data;
            m_length = length;
        }
    }

    public class ResponseEventArgs : EventArgs
    {
        private int m_FunCode;
        /// <summary>
        /// 业务功能号
        /// </summary>
        public int FunctionCode
        {
            get { return m_FunCode; }
        }
        private RecordSet m_RecordSet;
        /// <summary>
        /// 从行情服务器发回的请求信息结构对象
        /// </summary>
        public RecordSet RecordSet
        {
            get { return m_RecordSet; }
        }
        /// <summary>
        /// Keeps the function code together with the server's RecordSet so a handler can tell which
        /// request the response belongs to.
        /// </summary>
        public ResponseEventArgs(int functionCode, RecordSet recordSet)
        {
            m_FunCode = functionCode;
            m_RecordSet = recordSet;
        }
    }
}
