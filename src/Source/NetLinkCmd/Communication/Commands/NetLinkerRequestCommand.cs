/*
 * Supplies the fixed key-and-type layouts that NetLinkerFunction.BuildRecordSet and BuildRow pair
 * with positional values to form server requests. Each layout is a static dictionary that is
 * created on first access and then reused, so every caller receives the same instance. Callers
 * must pass values in the order the keys are added, because the builders match entries to values
 * by position. Most layouts begin with a numeric FuncCode; the five history quote layouts instead
 * begin with ExchangeId and carry no FuncCode entry.
 */
using System;
using System.Collections.Generic;
using EPMTradeLib;

namespace Zalrilia.Apis.Communication
{
    public static class RequestItemsType
    {
        /// <summary>
        /// Backing caches for the layouts below; each stays null until its property is first read.
        /// </summary>
        static Dictionary<string, EnumDataItemType> dicRequestLogOnItems, dicRequestOnlyFunCode, dicRequestCacheData;
        static Dictionary<string, EnumDataItemType> dicRequestHisQuoteTick, dicRequestHisQuoteMultiLine, dicRequestHisQuoteSortGoodsCode, dicRequestHisQuoteSortGoodsGroup, dicRequestHisQuoteSortGoodsGroupMultiCol;
        static Dictionary<string, EnumDataItemType> dicRequestXxdl, dicRequestNews, dicRequestModifyPassword, dicRequestEconomyIndex, dicRequestByExchangeSecCode, dicRequestByExchangeWrtCode, dicRequestFinanceData;
        /// <summary>
        /// Seven-entry logon layout. A call with only five values fills FuncCode, UID, PWD, Version
        /// and RemoteIp, and leaves RemotePort and Relogin out of the request.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestLogOnItems
        {
            get
            {
                // The null check means the dictionary is built once. Later reads return the same
                // object, so any entry a caller adds to it stays there for all later requests.
                if (dicRequestLogOnItems == null)
                {
                    dicRequestLogOnItems = new Dictionary<string, EnumDataItemType>();
                    dicRequestLogOnItems.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestLogOnItems.Add("UID", EnumDataItemType.String);
                    dicRequestLogOnItems.Add("PWD", EnumDataItemType.String);
                    dicRequestLogOnItems.Add("Version", EnumDataItemType.String);
                    dicRequestLogOnItems.Add("RemoteIp", EnumDataItemType.String);
                    dicRequestLogOnItems.Add("RemotePort", EnumDataItemType.String);
                    dicRequestLogOnItems.Add("Relogin", EnumDataItemType.Numeric);
                }
                return dicRequestLogOnItems;
            }
        }
        /// <summary>
        /// Layout for requests that carry nothing but the function code. One value fills it, and
        /// the builders ignore any extra values.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestOnlyFunCode
        {
            get
            {
                if (dicRequestOnlyFunCode == null)
                {
                    dicRequestOnlyFunCode = new Dictionary<string, EnumDataItemType>();
                    dicRequestOnlyFunCode.Add("FuncCode", EnumDataItemType.Numeric);
                }
                return dicRequestOnlyFunCode;
            }
        }
        /// <summary>
        /// Function code followed by an MDATE string.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestCacheData
        {
            get
            {
                if (dicRequestCacheData == null)
                {
                    dicRequestCacheData = new Dictionary<string, EnumDataItemType>();
                    dicRequestCacheData.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestCacheData.Add("MDATE", EnumDataItemType.String);
                }
                return dicRequestCacheData;
            }
        }
        /// <summary>
        /// Adds MDATE1 after MDATE; a call with two values sends FuncCode and MDATE only.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestFinanceData
        {
            get
            {
                if (dicRequestFinanceData == null)
                {
                    dicRequestFinanceData = new Dictionary<string, EnumDataItemType>();
                    dicRequestFinanceData.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestFinanceData.Add("MDATE", EnumDataItemType.String);
                    dicRequestFinanceData.Add("MDATE1", EnumDataItemType.String);
                }
                return dicRequestFinanceData;
            }
        }
        /// <summary>
        /// Five keys: the function code, then Exchange, SecCode, Start and End, all sent as strings
        /// except the code.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestXxdl
        {
            get
            {
                if (dicRequestXxdl == null)
                {
                    dicRequestXxdl = new Dictionary<string, EnumDataItemType>();
                    dicRequestXxdl.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestXxdl.Add("Exchange", EnumDataItemType.String);
                    dicRequestXxdl.Add("SecCode", EnumDataItemType.String);
                    dicRequestXxdl.Add("Start", EnumDataItemType.String);
                    dicRequestXxdl.Add("End", EnumDataItemType.String);
                }
                return dicRequestXxdl;
            }
        }
        /// <summary>
        /// Function code plus a LastTime string.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestEconomyIndex
        {
            get
            {
                if (dicRequestEconomyIndex == null)
                {
                    dicRequestEconomyIndex = new Dictionary<string, EnumDataItemType>();
                    dicRequestEconomyIndex.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestEconomyIndex.Add("LastTime", EnumDataItemType.String);
                }
                return dicRequestEconomyIndex;
            }
        }
        /// <summary>
        /// DataLen is the only Numeric field after the code, and it must be the fourth value.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestNews
        {
            get
            {
                if (dicRequestNews == null)
                {
                    dicRequestNews = new Dictionary<string, EnumDataItemType>();
                    dicRequestNews.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestNews.Add("Exchange", EnumDataItemType.String);
                    dicRequestNews.Add("SecCode", EnumDataItemType.String);
                    dicRequestNews.Add("DataLen", EnumDataItemType.Numeric);
                }
                return dicRequestNews;
            }
        }
        /// <summary>
        /// Layout for requests keyed on an exchange and a security code; the code is the first
        /// value, Exchange the second and SecCode the third.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestByExchangeSecCode
        {
            get
            {
                if (dicRequestByExchangeSecCode == null)
                {
                    dicRequestByExchangeSecCode = new Dictionary<string, EnumDataItemType>();
                    dicRequestByExchangeSecCode.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestByExchangeSecCode.Add("Exchange", EnumDataItemType.String);
                    dicRequestByExchangeSecCode.Add("SecCode", EnumDataItemType.String);
                }
                return dicRequestByExchangeSecCode;
            }
        }
        /// <summary>
        /// WrtCodes holds a single string value, so several codes must arrive as one string in the
        /// third position.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestByExchangeWrtCodes
        {
            get
            {
                if (dicRequestByExchangeWrtCode == null)
                {
                    dicRequestByExchangeWrtCode = new Dictionary<string, EnumDataItemType>();
                    dicRequestByExchangeWrtCode.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestByExchangeWrtCode.Add("Exchange", EnumDataItemType.String);
                    dicRequestByExchangeWrtCode.Add("WrtCodes", EnumDataItemType.String);
                }
                return dicRequestByExchangeWrtCode;
            }
        }

        /// <summary>
        /// UID, OLDPWD and NEWPWD follow the code in that order; swapping the last two values would
        /// send each password under the other's key.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestModifyPassword
        {
            get
            {
                if (dicRequestModifyPassword == null)
                {
                    dicRequestModifyPassword = new Dictionary<string, EnumDataItemType>();
                    dicRequestModifyPassword.Add("FuncCode", EnumDataItemType.Numeric);
                    dicRequestModifyPassword.Add("UID", EnumDataItemType.String);
                    dicRequestModifyPassword.Add("OLDPWD", EnumDataItemType.String);
                    dicRequestModifyPassword.Add("NEWPWD", EnumDataItemType.String);
                }
                return dicRequestModifyPassword;
            }
        }

        /// <summary>
        /// Three keys and no FuncCode entry, so a function code passed as the first value would
        /// land under ExchangeId.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestHisQuoteTick
        {
            get
            {
                if (dicRequestHisQuoteTick == null)
                {
                    dicRequestHisQuoteTick = new Dictionary<string, EnumDataItemType>();
                    dicRequestHisQuoteTick.Add("ExchangeId", EnumDataItemType.String);
                    dicRequestHisQuoteTick.Add("GoodsCode", EnumDataItemType.String);
                    dicRequestHisQuoteTick.Add("Type", EnumDataItemType.Number);
                }
                return dicRequestHisQuoteTick;
            }
        }
        /// <summary>
        /// Six keys. StartTime and EndTime are the fifth and sixth values, so a call with four
        /// values sends no time range.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestHisQuoteMultiLine
        {
            get
            {
                if (dicRequestHisQuoteMultiLine == null)
                {
                    dicRequestHisQuoteMultiLine = new Dictionary<string, EnumDataItemType>();
                    dicRequestHisQuoteMultiLine.Add("ExchangeId", EnumDataItemType.Number);
                    dicRequestHisQuoteMultiLine.Add("GoodsCode", EnumDataItemType.String);
                    dicRequestHisQuoteMultiLine.Add("Type", EnumDataItemType.Number);
                    dicRequestHisQuoteMultiLine.Add("DataLen", EnumDataItemType.Numeric);
                    dicRequestHisQuoteMultiLine.Add("StartTime", EnumDataItemType.Numeric);
                    dicRequestHisQuoteMultiLine.Add("EndTime", EnumDataItemType.Numeric);
                }
                return dicRequestHisQuoteMultiLine;
            }
        }
        /// <summary>
        /// Same as the multi-line layout through Type, followed by three Numeric column slots; a
        /// call with fewer than six values leaves the trailing columns out.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestHisQuoteSortGoodsCode
        {
            get
            {
                if (dicRequestHisQuoteSortGoodsCode == null)
                {
                    dicRequestHisQuoteSortGoodsCode = new Dictionary<string, EnumDataItemType>();
                    dicRequestHisQuoteSortGoodsCode.Add("ExchangeId", EnumDataItemType.Number);
                    dicRequestHisQuoteSortGoodsCode.Add("GoodsCode", EnumDataItemType.String);
                    dicRequestHisQuoteSortGoodsCode.Add("Type", EnumDataItemType.Number);
                    dicRequestHisQuoteSortGoodsCode.Add("Column1", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsCode.Add("Column2", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsCode.Add("Column3", EnumDataItemType.Numeric);
                }
                return dicRequestHisQuoteSortGoodsCode;
            }
        }
        /// <summary>
        /// Same shape as the goods-code layout, but keyed by GoodsGroupId in place of GoodsCode.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestHisQuoteSortGoodsGroup
        {
            get
            {
                if (dicRequestHisQuoteSortGoodsGroup == null)
                {
                    dicRequestHisQuoteSortGoodsGroup = new Dictionary<string, EnumDataItemType>();
                    dicRequestHisQuoteSortGoodsGroup.Add("ExchangeId", EnumDataItemType.Number);
                    dicRequestHisQuoteSortGoodsGroup.Add("GoodsGroupId", EnumDataItemType.Number);
                    dicRequestHisQuoteSortGoodsGroup.Add("Type", EnumDataItemType.Number);
                    dicRequestHisQuoteSortGoodsGroup.Add("Column1", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroup.Add("Column2", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroup.Add("Column3", EnumDataItemType.Numeric);
                }
                return dicRequestHisQuoteSortGoodsGroup;
            }
        }
        /// <summary>
        /// Extends the group layout to ten column slots, thirteen keys in all; a call with six
        /// values fills only Column1 to Column3.
        /// </summary>
        public static Dictionary<string, EnumDataItemType> RequestHisQuoteSortGoodsGroupMultiCol
        {
            get
            {
                if (dicRequestHisQuoteSortGoodsGroupMultiCol == null)
                {
                    dicRequestHisQuoteSortGoodsGroupMultiCol = new Dictionary<string, EnumDataItemType>();
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("ExchangeId", EnumDataItemType.Number);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("GoodsGroupId", EnumDataItemType.Number);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Type", EnumDataItemType.Number);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column1", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column2", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column3", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column4", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column5", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column6", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column7", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column8", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column9", EnumDataItemType.Numeric);
                    dicRequestHisQuoteSortGoodsGroupMultiCol.Add("Column10", EnumDataItemType.Numeric);
                }
                return dicRequestHisQuoteSortGoodsGroupMultiCol;
            }
        }
    }
}
