/*
 * Moves data between the local system and a shop web service. Each call builds XML or a small
 * parameter dictionary, sends it through TryAndLog, and then either returns the raw reply or
 * parses it into model objects. TryAndLog takes the endpoint from the ShopInfo passed to the
 * constructor, and CastXMLToDicEntry adds app_key, timestamp and sign to every request before
 * ServiceHelper sends it. Download methods turn Trade elements into OrderInfo through the Cast
 * helpers, while upload methods serialise lists under a plural root element. Several ReBack
 * methods take the shop's reply together with a list and write matching rows through an IDataBase.
 * Product uploads first pass through ChangeValuesByConfig, which uses a per-AppKey config document
 * and reflection to remap or blank properties in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Services.Crm.EcWebService;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.Web.Script.Serialization;
using Raldalin.Business.Sync.BsCode.SyncHelper;
using Raldalin.Models.Model.Orders;
using Raldalin.Models.Model.Products;
using Raldalin.Models.Model.Software;

namespace Raldalin.Business.Sync.BsCode
{
    /// <summary>
    /// 与商城 WebService 进行数据同步的服务
    /// </summary>
    public class EcsServices : IEcsServices
    {
        #region members
        // xml 中添加 <?xml version="1.0" encoding="UTF-8"?> 声明，以适应淘宝接口
        readonly XDeclaration XML_DECLARATION = new XDeclaration("1.0", "utf-8", null);

        /// <summary>
        /// Shop settings received in the constructor and shared by every call. ShopUrl gives the
        /// endpoint, AppKey and AppSecret feed the request signature, and AppKey also selects the
        /// config document read by the product and stock uploads.
        /// </summary>
        ShopInfo m_shopInfo = null;
        #endregion
 
        #region constructor

        /// <summary>
        /// Stores the shop record without checking it. A null value only shows up later:
        /// GetWebServicesURL throws, and TryAndLog catches that and returns its error string.
        /// </summary>
        public EcsServices(ShopInfo si)
        {
            m_shopInfo = si;
        }

        #endregion

        #region private methods

        /// <summary>
        /// 发生异常情况时输出日志
        /// </summary>
        /// <param name="Caption">标题</param>
        /// <param name="Content">日志内容</param>
        private void WriteLog(string Caption, string Content, LogType Type)
        {
            // Takes a logger from LogHelper, sets caption and content, and writes it at the given
            // level. Used for failed or suspicious service replies, unparsable results and caught
            // exceptions.
            ILog log = LogHelper.GetLogger();
            log.Caption = Caption;
            log.Content.AppendNewLine(Content);
            log.WriteLog(Type);
        }

        /// <summary>
        /// 取得 WebService 应用连接
        /// </summary>
        /// <returns>WebService 应用连接</returns>
        private string GetWebServicesURL()
        {
            // With no shop record there is no address to call. When this runs inside TryAndLog,
            // the exception is caught there and becomes the <ErrorCode>300</ErrorCode> reply.
            if (m_shopInfo == null)
            {
                throw new ArgumentNullException();
            }

           string webUrl = null;
            if (m_shopInfo.ShopUrl.StartsWith("http://"))
            {
                webUrl = m_shopInfo.ShopUrl + "/ECSync/index.asmx";
            }
            else if (m_shopInfo.ShopUrl.StartsWith("https://"))
            {
                webUrl = m_shopInfo.ShopUrl + "/ECSync/index.asmx";
            }
            else
            {
                webUrl = "http://" + m_shopInfo.ShopUrl + "/ECSync/index.asmx";
            }

            return webUrl;
        }

        /// <summary>
        /// 调用 SiteInterface 接口
        /// </summary>
        /// <param name="interfaceName">动作名称</param>
        /// <param name="paramDic">Web 服务传入的参数</param>
        /// <returns>WebService 调用结果</returns>
        private string TryAndLog(string interfaceName, IDictionary<string, string> paramDic)
        {
            try
            {
                // Creates a new ServiceHelper for each call and passes it the action name plus the
                // signed parameter array. GetWebServicesURL is evaluated before CastXMLToDicEntry,
                // so a missing shop record fails before any signing. CastXMLToDicEntry adds keys
                // to paramDic itself, so the caller's dictionary is changed by the call.
                string result = new ServiceHelper(GetWebServicesURL()).RouterRest(interfaceName, CastXMLToDicEntry(paramDic));
                // This test only decides whether the reply is logged as an error. The reply is
                // still returned unchanged, so every caller has to inspect the text itself to
                // detect a failure.
                if(result.IndexOf("ErrorCode")  > 0 || result.IndexOf("fail") >= 0)
                {
                    WriteLog("调用 " +interfaceName + " 接口时候，出现异常。", result, LogType.Error);
                }
                return result;
            }
            catch (Exception e)
            {
                // Any exception from building the URL, reformatting the xml parameter, signing or
                // the transport ends up here. It is logged with the action name and stack trace
                // and replaced by a fixed ErrorCode 300 string, so no exception leaves TryAndLog.
                WriteLog("调用接口" + interfaceName + "出错，可能是TryAndLog路由接口出错或超时。", interfaceName + "\r\n" + e.Message + "\r\n" + e.StackTrace, LogType.Error);
                return "<ErrorCode>300</ErrorCode>";
            }
        }

        /// <summary>
        /// 生成 API 方法中 params 参数需要的格式
        /// </summary>
        /// <param name="paramDic">参数列表</param>
        /// <returns>params 参数需要的格式</returns>
        private DictionaryEntry[] CastXMLToDicEntry(IDictionary<string, string> paramDic)
        {
            // A null dictionary gives an empty array. The request then goes out without app_key,
            // timestamp or sign, because those are only added to a non-null dictionary.
            if (paramDic == null)
            {
                return new DictionaryEntry[0];
            }

            //检查 xml 中是否有折行、多余的 tab 和回车，有则都删除
            if (paramDic.ContainsKey("xml"))
            {
                // Parsing and re-serialising with DisableFormatting puts the XML on one line, and
                // tabs, CR and LF are then removed from the whole string, including text values.
                // XElement.ToString emits only the element, so a declaration in the input does not
                // survive. A value that is not XML throws here and TryAndLog catches it.
                paramDic["xml"] = XElement.Parse(paramDic["xml"], LoadOptions.PreserveWhitespace).ToString(SaveOptions.DisableFormatting).Replace("\t", "").Replace("\r", "").Replace("\n", "");
           }

            // app_key and timestamp must be in the dictionary before CreateSign runs, and sign is
            // added last. Dictionary.Add throws on a duplicate key, so callers must not supply
            // these three keys or pass the same dictionary to a second call.
            paramDic.Add("app_key", m_shopInfo.AppKey);

            // Local clock time in the fixed pattern yyyy-MM-dd HH:mm:ss, for example 2 seconds
            // past 9 in the morning formats as 09:00:02 after the date part.
            paramDic.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // CreateSign receives the full dictionary, already holding the caller's keys plus
            // app_key and timestamp, together with the shop's AppSecret. Because the xml value was
            // normalised above, the signature is computed over the exact text that is sent.
            paramDic.Add("sign", CommonDo.CreateSign(paramDic, m_shopInfo.AppSecret));


            // Sized after all additions, so with one caller key the array holds four entries: that
            // key, app_key, timestamp and sign. Entries follow the dictionary's enumeration order.
            DictionaryEntry[] entrys = new DictionaryEntry[paramDic.Count];

            int count = 0;
            DictionaryEntry entry;
            foreach (String key in paramDic.Keys)
            {
                entry = new DictionaryEntry();
                entry.Key = key;
                entry.Value = paramDic[key];
                entrys[count] = entry;
                count++;
            }
            return entrys;
        }

        #region 类型转换
        /// <summary>
        /// Turns one Trade element into an OrderInfo. RID, PmtFee, CouponFaceValue, OrderType,
        /// PayName, PayStatus and DeliveryTime are optional and default to null or 0. Every other
        /// element read here is required, and a missing one throws NullReferenceException. Names
        /// are case-sensitive, so the reply must spell Buyermemo and Createtime exactly that way.
        /// </summary>
        private OrderInfo CastXMLToOrderInfo(XElement tradeXMLEle)
        {
                // Money fields go through ConvertHelper.ToDecimal and Createtime through
                // ConvertHelper.ToDateTime, so malformed numbers or dates are handled by those
                // helpers. UserCode from the reply is stored as MemberCode and IsType as
                // MemberIsType.
                OrderInfo trade = new OrderInfo
            {
                                RID=tradeXMLEle.Element("RID") == null ? null : tradeXMLEle.Element("RID").Value,
                AddAddr=tradeXMLEle.Element("AddAddr").Value,
                AddMobile=tradeXMLEle.Element("AddMobile").Value,
                AddName=tradeXMLEle.Element("AddName").Value,
                AddTel=tradeXMLEle.Element("AddTel").Value,
                PmtFee = tradeXMLEle.Element("PmtFee") == null ? 0 : ConvertHelper.ToDecimal(tradeXMLEle.Element("PmtFee").Value),
                CouponFaceValue = tradeXMLEle.Element("CouponFaceValue") == null ? 0 : ConvertHelper.ToDecimal(tradeXMLEle.Element("CouponFaceValue").Value),
                BuyerMemo = tradeXMLEle.Element("Buyermemo").Value,
                CreateTime = ConvertHelper.ToDateTime(tradeXMLEle.Element("Createtime").Value),

                FinalFee=ConvertHelper.ToDecimal(tradeXMLEle.Element("FinalFee").Value),
                ItemsFee = ConvertHelper.ToDecimal(tradeXMLEle.Element("ItemsFee").Value),//订单的总价，折扣前。
                ItemsQty=ConvertHelper.ToDecimal(tradeXMLEle.Element("ItemsQty").Value),
                MemberCode=tradeXMLEle.Element("UserCode").Value.ToString(),//后台提供
                MemberIsType=tradeXMLEle.Element("IsType").Value.ToString(),//会员类型
                OrderID=tradeXMLEle.Element("OrderID").Value.ToString(),
                TradeStatus=tradeXMLEle.Element("TradeStatus").Value.ToString(),

                DlyFee =ConvertHelper.ToDecimal(tradeXMLEle.Element("DlyFee").Value),//运费
                DlyName=tradeXMLEle.Element("DlyName").Value,//配送方式
                Employee=tradeXMLEle.Element("Employee").Value,//订单业务员
                TravelNo=tradeXMLEle.Element("TravelNo").Value,//订单号
                
                KUserCode =tradeXMLEle.Element("KUserCode").Value,
                OrderType = tradeXMLEle.Element("OrderType")==null? null : tradeXMLEle.Element("OrderType").Value,//订单类型
                PayName = tradeXMLEle.Element("PayName") == null ? null : tradeXMLEle.Element("PayName").Value,//支付方式
                PayStatus = tradeXMLEle.Element("PayStatus") == null ? null : tradeXMLEle.Element("PayStatus").Value,//支付状态
                DeliveryTime = tradeXMLEle.Element("DeliveryTime") == null ? null : tradeXMLEle.Element("DeliveryTime").Value,//送货时间

                OrderItems = CastOrderItemInfoXMLElementToObject(tradeXMLEle).ToList(),

                OrderPays = CastOrderPayTypeInfoXMLElementToObject(tradeXMLEle).ToList()


            };

            return trade;
        }

        /// <summary>
        /// Turns every Order element anywhere under the trade into an OrderItemInfo and stamps each
        /// one with the parent trade's OrderID. The sequence is lazy, and the ToList in
        /// CastXMLToOrderInfo runs it while the trade is built. Missing GoodType becomes "0",
        /// Weight and KUserCode become empty strings, Tax and ItemMemo become null, and the other
        /// optional numbers become 0. The GoodsInfo fields GoodsID, ProductName, ProductNo, Props
        /// and ProductID, plus Price, Qty and Total, are required.
        /// </summary>
        private IEnumerable<OrderItemInfo> CastOrderItemInfoXMLElementToObject(XElement ele)
        {
            var orderInfo = ele.Descendants("Order").Select(order => new OrderItemInfo
             {
                 OrderID = ele.Element("OrderID").Value,
                 Price = ConvertHelper.ToDecimal(order.Element("Price").Value),
                 Qty = ConvertHelper.ToDecimal(order.Element("Qty").Value),
                 Total = ConvertHelper.ToDecimal(order.Element("Total").Value),
                 GoodType=order.Element("GoodType")==null?"0":order.Element("GoodType").Value.ToString(),//货品类型：0为实物商品，1为赠品
                 Weight=order.Element("Weight")==null?"":order.Element("Weight").Value.ToString(),
                 Cost = order.Element("Cost")==null?0: ConvertHelper.ToDecimal(order.Element("Cost").Value),
                 PmtFee = order.Element("PmtFee") == null ? 0 : ConvertHelper.ToDecimal(order.Element("PmtFee").Value),
                 CouponFaceValue = order.Element("CouponFaceValue") == null ? 0 : ConvertHelper.ToDecimal(order.Element("CouponFaceValue").Value),
                 KUserCode= order.Element("KUserCode")==null ? "" : order.Element("KUserCode").Value.ToString(),
                 Tax= order.Element("Tax") == null ? null : order.Element("Tax").Value.ToString(),
                 ItemMemo= order.Element("ItemMemo") == null ? null : order.Element("ItemMemo").Value.ToString(),
                 PriceTax= order.Element("PriceTax") == null ? 0 :ConvertHelper.ToDecimal( order.Element("PriceTax").Value),
                 TotalTax= order.Element("TotalTax") == null ? 0 :ConvertHelper.ToDecimal(order.Element("TotalTax").Value),
                 Goods = new GoodsInfo
                 {
                     GoodsID = order.Element("GoodsID").Value.ToString(),
                     ProductName = order.Element("ProductName").Value,
                     ProductNo = order.Element("ProductNo").Value,
                     Props = order.Element("Props").Value,
                     ProductID=order.Element("ProductID").Value
                 }
             }
              );
            return orderInfo;
        }

        /// <summary>
        /// Payment lines are read from lowercase pay elements anywhere under the trade. Every field
        /// is optional: missing text becomes an empty string and a missing PayMoney becomes 0, so
        /// even an empty pay element gives one OrderPays.
        /// </summary>
        private IEnumerable<OrderPays> CastOrderPayTypeInfoXMLElementToObject(XElement ele)
        {
            var payInfo = ele.Descendants("pay").Select(pay => new OrderPays
            {
                PayId = pay.Element("PayId") == null ? "" : pay.Element("PayId").Value.ToString(),
                PayNo = pay.Element("PayNo") == null ? "" : pay.Element("PayNo").Value.ToString(),
                PayName = pay.Element("PayName") == null ? "" : pay.Element("PayName").Value.ToString(),
                PayMoney = pay.Element("PayMoney") == null ? 0 : ConvertHelper.ToDecimal(pay.Element("PayMoney").Value)
            });
            return payInfo;
        }
        #endregion

        #endregion

        #region public methods

        #region 供商城调用的接口

        #region GetSyncData

        /// <summary>
        /// 获取进销存系统中的订单列表 P
        /// </summary>
        /// <returns>订单列表</returns>
        public List<OrderInfo> GetOrders()
        {
            // lastsynctime is sent as an empty string. The return-order and charge calls send the
            // current time instead.
            string strXML = TryAndLog("GetOrders", new Dictionary<string, string>()
            {
                { "lastsynctime",""}
            });

            XDocument xDoc = null;
            // Only a reply that XmlHelper.TryParse accepts is mapped. TryAndLog's own
            // <ErrorCode>300</ErrorCode> is well-formed XML with no RetCount and no Trade, so if
            // TryParse accepts it, the method returns an empty list rather than null.
            if (XmlHelper.TryParse(strXML, out xDoc))
            {
               // A RetCount whose text is exactly "0" means no orders and returns null. A missing
               // RetCount falls through to the Trade scan, so callers must handle both null and an
               // empty list.
               var retCountXE=  xDoc.Descendants("RetCount").FirstOrDefault();
                //为零返回
                if (retCountXE!=null && retCountXE.Value == "0") { return null;}


                // Maps Trade elements found at any depth. A Trade that lacks a required child
                // throws out of ToList, and nothing in this method catches it.
                var tradeArray = xDoc.Descendants("Trade").Select(tradeXEle => CastXMLToOrderInfo(tradeXEle));
                
                
                return tradeArray.ToList();
            }
            else
            {
                // Text that is not XML is logged with the full reply, and the method returns null,
                // the same result as a zero count.
                WriteLog("GetOrders 返回结果不是XML。", strXML, LogType.Error);
            }

            return null;

        }

        /// <summary>
        /// 获取进销存系统中的退货订单列表 P
        /// </summary>
        /// <returns>订单列表</returns>
        public List<OrderInfo> GetTuiHuodanOrders()
        {
            // lastsynctime carries DateTime.Now formatted with the current culture's default
            // pattern.
            string xmlStr = TryAndLog("GetTuiHuoRequests", new Dictionary<string, string>()
            {
                { "lastsynctime", DateTime.Now.ToString()}
            });

            XDocument xDoc = null;


            //临时转换一下
            xmlStr = xmlStr.Replace("&lt;", "<");
            // Turning &lt; and &gt; back into brackets lets a payload that arrived entity-escaped
            // be parsed as real elements. Escaped brackets inside text values are unescaped too,
            // and if that leaves the string malformed, the log branch runs instead.
            xmlStr = xmlStr.Replace("&gt;", ">");


            if (XmlHelper.TryParse(xmlStr.ToString(), out xDoc))
            {
                //为零直接返回
                var retCountXE = xDoc.Descendants("RetCount").FirstOrDefault();
                // Same zero-count rule as GetOrders: RetCount text "0" returns null.
                if (retCountXE != null && retCountXE.Value == "0") { return null; }


                // The Trade scan runs on a new parse of the same unescaped text. A Trade with a
                // missing required element throws from ToList to the caller.
                var tradeArray = XDocument.Parse(xmlStr.ToString()).Descendants("Trade").Select(tradeXEle => CastXMLToOrderInfo(tradeXEle));

                return tradeArray.ToList();
            }

            else
            {
                // Unparsable replies are logged and the method returns null.
                WriteLog("GetTuiHuodanOrders 返回结果异常", xmlStr, LogType.Error);
            }

            return null;

        }

        /// <summary>
        /// (已经废弃请不要使用)将已经返回过单号(TravelNo)的订单回写到 EcShopSync 中
        /// </summary>
        /// <param name="list">已回写过单号(TravelNo)的订单列表</param>
        /// <returns>返回执行结果 1: 成功 -99: 失败</returns>
        public string RebackPostingOrders(List<OrderInfo> list)
        {
            // Builds a Trades, Trade, Orders, Order tree and posts it as UpdateSoftOrderToWeb.
            // Each line's Qty comes from order.Goods.Qty, and PTypeID comes from
            // order.Goods.ProductID. Every Order is tagged with Source "soft". A null list, a null
            // OrderItems or a null Goods throws while the tree is enumerated.
            XDocument xDoc = new XDocument(XML_DECLARATION
                , new XElement("Trades"
                    , from li in list
                      select
                      (object)new XElement("Trade"
                          , new XElement("OrderID", li.OrderID)
                          , new XElement("Createtime", li.CreateTime)
                          , new XElement("ItemsFee", li.ItemsFee)
                          , new XElement("ItemsQty", li.ItemsQty)
                          , new XElement("FinalFee", li.FinalFee)
                          , new XElement("KTypeID", li.KtypeID)
                          , new XElement("KUserCode", li.KUserCode)
                          , new XElement("DlyName", li.DlyName)
                          , new XElement("DlyNo", li.DlyNo)
                          , new XElement("Orders"
                                  , from order in li.OrderItems
                                    select
                                    (object)new XElement("Order"
                                      , new XElement("PTypeID", order.Goods.ProductID)
                                      , new XElement("ProductNo", order.Goods.ProductNo)
                                      , new XElement("ProductName", order.Goods.ProductName)
                                      , new XElement("Price", order.Price)
                                      , new XElement("Qty", order.Goods.Qty)
                                      , new XElement("Total", order.Total)
                                      , new XElement("KTypeID", order.KTypeID)
                                      , new XElement("KUserCode", order.KUserCode)
                                      , new XElement("Tax", order.Tax)
                                      , new XElement("Source", "soft")
                                   )
                            )
                      )
                    )
            );

            // Returns the shop's raw text, so the 1 / -99 results named in the summary are
            // whatever string the service sends back.
            return TryAndLog("UpdateSoftOrderToWeb", new Dictionary<string, string>()
            {
                { "xml", xDoc.ToString(SaveOptions.DisableFormatting) }            
            });

        }

        /// <summary>
        /// (弃用)获取进销存中已经导入的预收款单
        /// </summary>
        /// <returns></returns>
        public List<WebUserChargeLog> GetUserChargeLog()
        {
            // Only empty text and the exact string "fail" are screened out before parsing. An
            // error reply such as the ErrorCode 300 string parses, has no Trade elements and gives
            // an empty list. Text that is not XML throws from XDocument.Parse to the caller.
            string strXML = TryAndLog("GetWebUserCharges", new Dictionary<string, string>()
            {
                { "lastsynctime",DateTime.Now.ToString()}
            });

            if (!ValidationHelper.IsNullOrEmpty(strXML) && strXML!="fail")
            {
                return (from trade in XDocument.Parse(strXML).Descendants("Trade")
                        select new WebUserChargeLog
                        {
                            // UID, Money, Btypeid, UserCode, Createtime, Description, UserID and
                            // SerialNumber are all required in each Trade. Money stays as text in
                            // BMoney, and Createtime goes through ConvertHelper.ToDateTime.
                            UID = trade.Element("UID").Value,//此用户的一次性完善资料
                            BMoney = trade.Element("Money").Value,//使用的总资金
                            BtypeID = trade.Element("Btypeid").Value,//往来单位Btypeid                               
                            UserCode = trade.Element("UserCode").Value,
                            Createtime = ConvertHelper.ToDateTime(trade.Element("Createtime").Value),
                            Description = trade.Element("Description").Value,//变动描述
                                 
                            UserID = trade.Element("UserID").Value,
                            SerialNumber = trade.Element("SerialNumber").Value,//单据流水号 

                        }).ToList();
            }


            return null;
        }

        /// <summary>
        /// 取消预存款(弃用)
        /// </summary>
        /// <returns></returns>
        public List<WebUserChargeLog> GetUserPrestoreMoney()
        {
            // Same guard as GetUserChargeLog: empty text or exactly "fail" gives null, and other
            // text must parse as XML or the method throws.
            string strXML = TryAndLog("GetUserPrestoreMoney", new Dictionary<string, string>()
            {
                { "lastsynctime",DateTime.Now.ToString()}
            });

            if (!ValidationHelper.IsNullOrEmpty(strXML) && strXML != "fail")
            {
                // Each Trade must supply UID, UserID, UserCode, UserName, UserType, Money,
                // Description, Btypeid, PayTypeNumber and Createtime. SerialNumber is not read
                // here.
                return (from trade in XDocument.Parse(strXML).Descendants("Trade")
                        select new WebUserChargeLog
                        {
                            UID = trade.Element("UID").Value,//此用户的一次性完善资料
                            UserID = trade.Element("UserID").Value,//此用会员id
                            UserCode = trade.Element("UserCode").Value,//此用户账户
                            UserName = trade.Element("UserName").Value,//此用户名称
                            UserType = trade.Element("UserType").Value,//此用户会员类型  0普通用户  1批发用户
                            BMoney = trade.Element("Money").Value,//使用的总资金

                            Description = trade.Element("Description").Value,//变动描述   
                            BtypeID = trade.Element("Btypeid").Value,//往来单位Btypeid  
                                PayTypeNumber=trade.Element("PayTypeNumber").Value,
                                Createtime = ConvertHelper.ToDateTime(trade.Element("Createtime").Value)

                        }).ToList();
            }
            return null;
        }

        /// <summary>
        /// 回写已经导入过的订单单号 P
        /// </summary>
        /// <param name="retstr">已经导入的对应的网单编号</param>
        /// <returns>商城的接口处理结果</returns>
        public string RebackImportedOrders(string retstr)
        {
            // retstr is sent unchanged as the xml parameter. The parsed document only serves as a
            // check that the text is XML.
            XDocument xDoc = null;
            String xmlResult = null;


            // Forwarding happens only when XmlHelper.TryParse accepts retstr.
            if (XmlHelper.TryParse(retstr, out xDoc))
            {
                xmlResult = TryAndLog("Update_Suc_Orders", new Dictionary<string, string>(){
                    { "xml", retstr}
                });
            }
            else
            {
                // An unparsable retstr is logged and no request is made, so the method returns
                // null. A null result therefore means nothing was sent, as opposed to a shop
                // reply.
                WriteLog("将下载成功进入进销存的订单回写到网店,ImportOrder返回错误", "返回结果：" + retstr, LogType.Error);

            }

            // Either the shop's raw reply or null when validation failed.
            return xmlResult;
        }

        /// <summary>
        /// 回写进销存金额变动单(弃用)
        /// </summary>
        /// <param name="retstr">已导入的金额变动单</param>
        /// <returns>回写结果</returns>
        public string RebackImportedBanlanceLog(string retstr)
        {
            // The XML is built by string concatenation, so retstr is inserted into the Str element
            // as raw markup, not escaped text. CastXMLToDicEntry later reparses this text, which
            // drops the declaration and the line breaks added by AppendLine.
            StringBuilder orderIDs = new StringBuilder();
            orderIDs.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            orderIDs.AppendLine("<Orders>");
            orderIDs.AppendLine("<Str>" + retstr + "</Str>");
            orderIDs.AppendLine("</Orders>");
            if (!ValidationHelper.IsNullOrEmpty(orderIDs))
            {
                // The xml parameter is the StringBuilder text including the declaration line; what
                // reaches the service is the single-line form produced in CastXMLToDicEntry.
                return TryAndLog("Update_Suc_UserChargeBanlanceLog", new Dictionary<string, string>()
			    {
				    { "xml", orderIDs.ToString() }
			    });
            }
            return "fail";
        }

        /// <summary>
        /// 回写进销存预收款单金额变动(弃用)
        /// </summary>
        /// <param name="retstr">已导入的预存款变动单</param>
        /// <returns>回写结果</returns>
        public string WriteBackUserPrestoreMoney(string retstr)
        {
            // Same validate-then-forward pattern as RebackImportedOrders, for the prestore money
            // action. It returns null without calling the service when retstr is not XML.
            XDocument xDoc = null;
            String xmlResult = null;

            if (XmlHelper.TryParse(retstr, out xDoc))
            {
                xmlResult = TryAndLog("Update_WriteBackUserPrestoreMoney", new Dictionary<string, string>()
			    {
				    { "xml", retstr }
			    });
            }
            else
            {
                // Logs the rejected text and leaves xmlResult null.
                WriteLog("将下载成功进入进销存的预存款变动单回写到网店,返回错误", "返回结果：" + retstr, LogType.Error);
            }

            return xmlResult;
        }

        /// <summary>
        /// 回写已经导入过的退货单 P
        /// </summary>
        /// <param name="retstr">已导入的退货单</param>
        /// <returns>是否成功</returns>
        public bool RebackImportedTuiHuodan(string retstr)
        {
            // Here retstr becomes the escaped text content of Str. RebackImportedBanlanceLog
            // inserts its string as raw markup instead.
            XElement xEle = new XElement("Orders");
            xEle.Add(new System.Xml.Linq.XElement("Str", retstr));
            string result = TryAndLog("Update_Suc_ImportTuiHuodan", new Dictionary<string, string>()
              {
                  { "xml", xEle.ToString()}
              });

            // The reply's whole text content must be exactly a bool literal such as "True" or
            // "false". Otherwise XElement.Parse or bool.Parse throws to the caller; the ErrorCode
            // 300 reply, for example, has the value "300" and makes bool.Parse throw.
            XElement xRet = XElement.Parse(result);
            return bool.Parse(xRet.Value);
        }

        /// <summary>
        /// 回写网上商城订单下载接口
        /// </summary>
        /// <returns>商城的接口处理结果</returns>
        public string RebackImportedSiteOrders(WebSiteEnum webSite, string xmlStr)
        {
            // Null or empty input returns null before any request is built.
            if (ValidationHelper.IsNullOrEmpty(xmlStr))
                return null;

            string xaddType = string.Empty;
            // Chooses the TableName text added to the XML. An enum value outside the five listed
            // cases leaves xaddType empty, and an empty TableName is still sent.
            switch (webSite)
            {
                case WebSiteEnum.Taobao:
                    xaddType = "TaobaoTrade";
                    break;
                case WebSiteEnum.PaiPai:
                    xaddType = "PaiPai_Order";
                    break;
                case WebSiteEnum.YiHaoDian:
                    xaddType = "YiHaoDian_Order";
                    break;
                case WebSiteEnum.JingDong:
                    xaddType = "JingDong_Order";
                    break;
                case WebSiteEnum.Alibaba:
                    xaddType = "Alibaba_Order";
                    break;
            }


            // xmlStr must be one well-formed element. TableName is appended as its last child, and
            // a parse error here is not caught and goes to the caller.
            XElement xEle = XElement.Parse(xmlStr);
            xEle.Add(new System.Xml.Linq.XElement("TableName", xaddType));
            string result = TryAndLog("UpdateSuccessSiteOrders", new Dictionary<string,string>() {
                {"xml",xEle.ToString()  }
            });

            // Raw reply from UpdateSuccessSiteOrders.
            return result;

        }
        #endregion

        #region GetSiteOrders

        /// <summary>
        /// 网上商店订单导入接口
        /// </summary>
        /// <returns></returns>
        public List<OrderInfo> GetSiteOrders(WebSiteEnum webSite)
        {
            // webSiteName carries the enum member's name from ToString, so renaming a member
            // changes the request. The outer try also covers the mapping, so a malformed Trade is
            // logged and gives null here, where GetOrders lets that exception reach the caller.
            try
            {

                string strXML = TryAndLog("GetOrderInfoListBySite", new Dictionary<string, string>()
                {
                    { "webSiteName",webSite.ToString() }
                });

                XDocument xDoc = null;
                if (XmlHelper.TryParse(strXML, out xDoc))
                {
                    // Same zero-count rule: RetCount text "0" returns null.
                    var retCountXE = xDoc.Descendants("RetCount").FirstOrDefault();
                    //为零返回
                    if (retCountXE != null && retCountXE.Value == "0") { return null; }


                    // Query syntax over the same CastXMLToOrderInfo mapping used by GetOrders.
                    var tradeArray =from xmlTrade in xDoc.Descendants("Trade") select CastXMLToOrderInfo(xmlTrade);

                    return tradeArray.ToList();
                }
                else
                {
                    WriteLog("GetOrderInfoListBySite 返回结果不是XML。", strXML, LogType.Error);
                }
            }
            catch (Exception ex)
            {
                // Logs only the exception message, without the stack trace.
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之GetOrderInfoListBySite出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }

            return null;
        }
        #endregion   

        #region 员工、商店用户

        /// <summary>
        /// 上传 Stype 资料
        /// </summary>
        /// <param name="list">Stype 数据集合</param>
        /// <returns>商城返回的处理结果列表</returns>
        public List<StypeInfo> UpLoadStype(List<StypeInfo> list)
        {
            // Each StypeInfo becomes a Stype element with TypeID, UserCode, FullName, ParID,
            // SonCount and Status. The result does not come from the input list.
            XDocument xDoc = new XDocument(XML_DECLARATION
                , new XElement("Stypes"
                    , from li in list
                      select
                      (object)new XElement("Stype"
                          , new XElement("TypeID", li.StypeID)
                          , new XElement("UserCode", li.SUserCode)
                          , new XElement("FullName", li.SFullName)
                          , new XElement("ParID", li.ParID)
                          , new XElement("SonCount", li.Soncount)
                          , new XElement("Status", li.Status))));

            string ret = TryAndLog("UpdateStypeInfo", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting)}
              });

            // The parse is unguarded: a non-XML reply throws to the caller. The ErrorCode 300
            // reply parses and yields an empty list.
            XDocument xDocRet = XDocument.Parse(ret);

            // Rebuilds StypeInfo objects only from Stype elements in the reply, each requiring all
            // six children. Order and membership follow the shop's echo, not the input.
            var msgs = from stype in xDocRet.Descendants("Stype")
                       select new StypeInfo
                       {
                           StypeID = stype.Element("TypeID").Value,
                           SUserCode = stype.Element("UserCode").Value,
                           SFullName = stype.Element("FullName").Value,
                           ParID = stype.Element("ParID").Value,
                           Soncount = stype.Element("SonCount").Value,
                           Status = stype.Element("Status").Value
                       };

            return msgs.ToList();
        }

        /// <summary>
        /// 上传 Stype 价格
        /// </summary>
        /// <param name="list">Stype 价格集合</param>
        /// <returns>商城返回的处理结果列表</returns>
        public List<StypePrice> UpLoadStypePrice(List<StypePrice> list)
        {
            // Sends the base Price plus Price1 to Price10 for each class and product pair, fifteen
            // children per element.
            XDocument xDoc = new XDocument(XML_DECLARATION
                , new XElement("StypePrices"
                    , from li in list
                      select
                      (object)new XElement("StypePrice"
                          , new XElement("STypeID", li.StypeID)
                          , new XElement("ProductID", li.ProductID)
                          , new XElement("ProductNo", li.ProductNo)
                          , new XElement("Price", li.Price)
                          , new XElement("Price1", li.Price1)
                          , new XElement("Price2", li.Price2)
                          , new XElement("Price3", li.Price3)
                          , new XElement("Price4", li.Price4)
                          , new XElement("Price5", li.Price5)
                          , new XElement("Price6", li.Price6)
                          , new XElement("Price7", li.Price7)
                          , new XElement("Price8", li.Price8)
                          , new XElement("Price9", li.Price9)
                          , new XElement("Price10", li.Price10)
                          , new XElement("Status", li.Status))));

            string ret = TryAndLog("UpdateStypePrice", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting)}
              });

            // Same unguarded parse as UpLoadStype.
            XDocument xDocRet = XDocument.Parse(ret);

            // Every StypePrice in the reply must carry all fifteen children, or the projection
            // throws during ToList.
            var msgs = from price in xDocRet.Descendants("StypePrice")
                       select new StypePrice
                       {
                           StypeID = price.Element("STypeID").Value,
                           ProductID = price.Element("ProductID").Value,
                           Price = price.Element("Price").Value,
                           Price1 = price.Element("Price1").Value,
                           Price2 = price.Element("Price2").Value,
                           Price3 = price.Element("Price3").Value,
                           Price4 = price.Element("Price4").Value,
                           Price5 = price.Element("Price5").Value,
                           Price6 = price.Element("Price6").Value,
                           Price7 = price.Element("Price7").Value,
                           Price8 = price.Element("Price8").Value,
                           Price9 = price.Element("Price9").Value,
                           Price10 = price.Element("Price10").Value,
                           ProductNo = price.Element("ProductNo").Value,
                           Status = price.Element("Status").Value
                       };

            return msgs.ToList();
        }

        /// <summary>
        /// 上传员工资料
        /// </summary>
        /// <param name="list">员工数据集合</param>
        /// <returns>商城的接口处理结果</returns>
        public string UpLoadEmployee(List<Models.Model.EmployeeInfo> list)
        {
            // Each employee becomes a User element with Etypeid, UserCode and UserName. The method
            // returns the raw reply.
            XDocument xDoc = new XDocument(XML_DECLARATION
                ,   new XElement("Users"
                        ,   from li in list
                            select
                            (object)new XElement("User"
                                , new XElement("Etypeid", li.EtypeID)
                                , new XElement("UserCode", li.EUserCode)
                                , new XElement("UserName", li.EFullName))));


            return TryAndLog("UpLoadEmployee", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting)}
              });
        }

        /// <summary>
        /// 上传商店供应商客户
        /// </summary>
        /// <param name="list">客户数据集合</param>
        /// <returns>商城的接口处理结果</returns>
        public string UpLoadUser(List<UserInfo> list)
        {
            // UserID is sent under the element name BtypeID. A null property still produces an
            // element, empty, because XElement keeps the child when its content is null.
            XDocument xDoc = new XDocument(XML_DECLARATION
                , new XElement("Users"
                    , from li in list
                      select
                      (object)new XElement("User"
                      , new XElement("BtypeID", li.UserID)
                      , new XElement("UserCode", li.UserCode)
                      , new XElement("UserName", li.UserName)
                      , new XElement("UserMoney", li.UserMoney)
                      , new XElement("UserCardType", li.UserCardType)
                      , new XElement("UserType", li.UserType)
                      , new XElement("UserCreade", li.UserCreade)
                      , new XElement("PriceType", li.PriceType)
                      , new XElement("Comment", li.Comment)
                      , new XElement("Mobile", li.Mobile)
                      , new XElement("EMail", li.EMail)
                      , new XElement("LinkMan", li.LinkMan)
                      , new XElement("Tel", li.Tel)
                      , new XElement("ckdz", li.ckdz)//经营扩展信息
                      )
                      ));


            return TryAndLog("UpLoadUser", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting) }                  
              });
        }

        /// <summary>
        /// 上传商店仓库资料
        /// </summary>
        /// <param name="list">仓库数据集合</param>
        /// <returns>商城的接口处理结果</returns>
        public string UpLoadStock(List<KtypeInfo> list)
        {
            // The id is written twice, as KTypeID and as KtypeID, which are distinct elements
            // because XML names are case-sensitive. StypeID is left out when it is null, empty or
            // whitespace only, because XElement ignores null content.
            XDocument xDoc = new XDocument(XML_DECLARATION
                , new XElement("Stocks"
                    , from li in list
                      select
                      (object)new XElement("Stock"
                            , new XElement("KTypeID", li.KtypeID)
                            , new XElement("KtypeID", li.KtypeID)
                            , !string.IsNullOrEmpty(li.StypeID) && li.StypeID.Trim().Length > 0 ? new XElement("StypeID", li.StypeID) : null
                            , new XElement("KUserCode", li.KUserCode)
                            , new XElement("KFullName", li.KFullName)
                      )
                      )

                );

            return TryAndLog("UpLoadStock", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting) }
              });

        }


        #endregion

        #region 商品资料

        /// <summary>
        /// 根据商品属性查询商品
        /// </summary>
        /// <param name="pname">商品名称</param>
        /// <param name="pno">商品编号</param>
        /// <param name="pagesize">每页显示记录数</param>
        /// <param name="current_page">当前页码</param>
        /// <param name="rowCount">返回总记录数</param>
        /// <param name="pageCount">返回总页码数</param>
        /// <returns>商品列表</returns>
        public List<GoodsInfo> GetProducts(string pname, string pno, int pagesize, int current_page, out int rowCount, out int pageCount)
        {
            // Filter and paging values travel as child elements of a Params root inside the xml
            // parameter. Numbers are written with ToString.
            XElement orderXml = new XElement("Params");
            orderXml.Add(new XElement("pname", pname));
            orderXml.Add(new XElement("pno", pno));
            orderXml.Add(new XElement("pagesize", pagesize.ToString()));
            orderXml.Add(new XElement("current_page", current_page.ToString()));

            string result = TryAndLog("GetProducts", new Dictionary<string, string>()
              {
                  { "xml",orderXml.ToString() }
              });

            // Only empty text reaches the else branch. The ErrorCode 300 string goes on to parsing
            // and returns an empty list with rowCount 100 and pageCount 1.
            if (!ValidationHelper.IsNullOrEmpty(result))
            {
                // Removes one leading character when it is not "<", so "x<Root/>" becomes
                // "<Root/>". Only that single character is removed.
                String xmlStr = Regex.Replace(result.ToString(), "^[^<]", "");

                XDocument xDoc = XDocument.Parse(xmlStr);
                
                var x = xDoc.Descendants("rowCount");
                // A missing rowCount defaults to 100 and a missing pageCount to 1. Only the first
                // occurrence of each is read, from any depth.
                rowCount = x.Count() == 0 ? 100 : ConvertHelper.ToInt32(x.First().Value);
                var y = xDoc.Descendants("pageCount");
                pageCount = (y.Count() == 0) ? 1 : ConvertHelper.ToInt32(y.First().Value);
                // Each Goods element needs GoodsID, ProductID, ProductNo, ProductName and Props.
                // Props is passed through CommonDo.FormatGoodsProps before it is stored.
                var ar = (from goodsInfo in xDoc.Descendants("Goods")
                          select new GoodsInfo
                          {
                              GoodsID = goodsInfo.Element("GoodsID").Value,
                              ProductID = goodsInfo.Element("ProductID").Value,
                              ProductNo = goodsInfo.Element("ProductNo").Value,
                              ProductName = goodsInfo.Element("ProductName").Value,
                              Props = CommonDo.FormatGoodsProps(goodsInfo.Element("Props").Value)
                          });

                return ar.ToList();

            }
            else
            {
                // Both out values must be assigned on every path, so the empty-reply case reports
                // 0 rows and 0 pages along with null.
                rowCount = 0;
                pageCount = 0;
                return null;
            }
        }

        /// <summary>
        /// 判断参数中的xml 是否选中【QTY】
        /// </summary>
        /// <param name="xDoc">配置文件</param>
        /// <param name="configValue">选择【QTY】后对应的值</param>
        /// <returns>是否是选中QTY</returns>
        private bool IsQtyChecked(XDocument xDoc, out string configValue)
        {
            // Reads Config/Qty. Its text becomes configValue, and it counts as checked only when
            // the checked attribute equals "1". Config, Qty and checked are all required; a
            // missing one throws.
            configValue = xDoc.Element("Config").Element("Qty").Value;
            return xDoc.Element("Config").Element("Qty").Attribute("checked").Value == "1";
        }

        /// <summary>
        /// 判断参数中的xml 是否选中【VirtualQty】
        /// </summary>
        /// <param name="xDoc">配置文件</param>
        /// <param name="configValue">选择【VirtualQty】后对应的值</param>
        /// <returns>是否是选中VirtualQty</returns>
        private bool IsVirtualQtyChecked(XDocument xDoc, out string configValue)
        {
            // Same rule for Config/VirtualQty: its text is returned and checked must be "1".
            configValue = xDoc.Element("Config").Element("VirtualQty").Value;
            return xDoc.Element("Config").Element("VirtualQty").Attribute("checked").Value == "1";
        }

        /// <summary>
        /// 上传商品库存
        /// </summary>
        /// <param name="list">商品列表</param>
        /// <returns>上传商品库存是否成功</returns>
        public string UploadStorageDetails(List<GoodsInfo> list)
        {
            //当配置中 Qty/VirtualQty 的 checked 为1的时候，才会取所选的值来更新网站库存

            var ConfigXDoc = CommonDo.GetConfigXDoc(m_shopInfo.AppKey);
            // Both config reads below need ConfigXDoc to be non-null and to contain Qty and
            // VirtualQty elements that carry a checked attribute.
            string configQtyValue = string.Empty;
            string configVirtualQtyValue = string.Empty;
            bool isQtyChecked = IsQtyChecked(ConfigXDoc, out configQtyValue);
            bool isVirtualQtyChecked = IsVirtualQtyChecked(ConfigXDoc, out configVirtualQtyValue);

            // Qty carries the real stock only when Qty is checked and its text is "Qty". Checked
            // with other text sends decimal.MaxValue, and unchecked sends one space. VirtualQty
            // goes the other way: checked with text "VirtualQty" sends decimal.MaxValue, checked
            // with other text sends li.Qty, unchecked sends a space. TempQty carries li.Qty in
            // every case. Example: Qty checked as "Qty", VirtualQty unchecked, stock 5 gives Qty
            // 5, TempQty 5 and VirtualQty " ".
            XDocument xDoc = new XDocument(XML_DECLARATION
                  , new XElement("Products"
                      , from li in list
                        select
                      (object)new XElement("Goods"
                      , new XElement("PTypeID", li.ProductID)
                      , new XElement("ProductNo", li.ProductNo)
                      , isQtyChecked ? (configQtyValue == "Qty" ?
                                    new XElement("Qty", li.Qty.ToString()) :
                                    new XElement("Qty", decimal.MaxValue.ToString())) :
                                    new XElement("Qty", " ")
                      , new XElement("TempQty", li.Qty)
                      , isVirtualQtyChecked ? (configVirtualQtyValue == "VirtualQty" ?
                                    new XElement("VirtualQty", decimal.MaxValue.ToString()) :
                                    new XElement("VirtualQty", li.Qty.ToString())) :
                                    new XElement("VirtualQty", " ")
                      , new XElement("KTypeID", li.KTypeID)
                      , new XElement("KUserCode", li.KUserCode)
                      , new XElement("KFullName", li.KFullName)
                      )
                  )
              );


            // Raw reply from UpdateQty.
            return TryAndLog("UpdateQty", new Dictionary<string, string>()
              {
                  {"xml",xDoc.ToString(SaveOptions.DisableFormatting)}
              });

        }




        /// <summary>
        /// 更新商品编码
        /// </summary>
        /// <param name="list">变更编码的商品列表</param>
        /// <returns>更新是否成功 1: 成功 -12: 商品 ID 不存在 -13:条码重复 -1: 其他错误</returns>
        public int UpdateProductNo(List<GoodsInfo> list)
        {
            // Each goods line is sent with GoodsID, ProductNo and PtypeID.
            XDocument xDoc = new XDocument(XML_DECLARATION, new XElement("Products", from li in list select
                        (object)new XElement("Goods", new XElement("GoodsID", li.GoodsID), new XElement("ProductNo", li.ProductNo), new XElement("PtypeID", li.ProductID))));

            string result = TryAndLog("UpdateProductNo", new Dictionary<string, string>()
              {
                  { "xml",xDoc.ToString(SaveOptions.DisableFormatting) }
              });

            // The reply must be a bare integer, as in the codes listed in the summary. int.Parse
            // throws on anything else, including XML such as the ErrorCode 300 string.
            return int.Parse(result);
        }


        /// <summary>
        /// 新建产品信息 P
        /// </summary>
        /// <param name="list">产品列表</param>
        /// <returns>商城的接口处理结果</returns>
        public string UploadProductInfo(List<ProductInfo> list)
        {
            #region changevalues by config
            // The config remap is best effort here. Because ChangeValuesByConfig edits items in
            // place, a failure partway leaves some products changed and others not, and the list
            // is uploaded in that state.
            try
            {
                ChangeValuesByConfig(list);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                // The message and stack trace go into the caption; no content is appended.
                log.Caption = "进行配置项设置出错！ " + ex.Message + ex.StackTrace;
                log.WriteLog(LogType.Error);
                
            }
            #endregion

            // The product XML is generated after the remap, so decimal.MaxValue and null values
            // left by it become single spaces.
            return TryAndLog("UploadProductInfo", new Dictionary<string, string>()
              {
                  { "xml",CreateProductInfoXMLText(list).ToString(SaveOptions.DisableFormatting) }
              });
        }

        //每次商城进行上传商品入口进行配置项设定
        private void ChangeValuesByConfig(List<ProductInfo> list)
        {
            // Rewrites every ProductInfo in place through reflection. A property named in
            // fieldList that has a Config element of the same name takes the value of the property
            // whose name is that element's text. A listed property without such an element keeps
            // its value. Any unlisted property is set to decimal.MaxValue if it is a value type,
            // otherwise null. CreateProductInfoXMLText writes both of those as a single space.
            var ConfigXDoc = CommonDo.GetConfigXDoc(m_shopInfo.AppKey);
            // With no config for this AppKey, the list is left exactly as passed in.
            if (ConfigXDoc == null) return;
            //需要设置的字段列表
            var fieldList = ConfigXDoc.Element("Config").Elements()
                .Where(x => x.Attribute("checked").Value == "1").Select(x => x.Name.LocalName).ToList();
            // These names are added to the Config children whose checked attribute is "1", so
            // identifiers, unit rates, pre-prices and descriptive fields are always kept. Every
            // Config child must have a checked attribute, or the Where above throws. Duplicate
            // names do no harm because the list is only used with Contains.
            fieldList.Add("ProductID");
            fieldList.Add("ProductNo");
            fieldList.Add("UnitRate");
            fieldList.Add("UnitRate2");
            fieldList.Add("UnitRate3");
            fieldList.Add("PrePrice1");
            fieldList.Add("PrePrice2");
            fieldList.Add("PrePrice3");
            fieldList.Add("PrePrice4");
            fieldList.Add("PrePrice5");
            fieldList.Add("PrePrice6");
            fieldList.Add("PrePrice7");
            fieldList.Add("PrePrice8");
            fieldList.Add("PrePrice9");
            fieldList.Add("PrePrice10");
            fieldList.Add("CSPZ");//生产批准文号
            fieldList.Add("Standard");//产品执行的质量标准
            fieldList.Add("Goods");//规格
            fieldList.Add("GoodsID");//规格ID
            fieldList.Add("ColorName");//颜色
            fieldList.Add("SizeName");//尺寸
            fieldList.Add("FormatID");//包装形式ID
            fieldList.Add("Name");//通用名称
            fieldList.Add("E_Name");//英文名称
            fieldList.Add("ChymistryName");//化学名称
            fieldList.Add("UsefulLifeMonth");//保质期(月)
            fieldList.Add("PermitNoPeriod");//保质期至
            fieldList.Add("PermitNo");//产品批准文号
            fieldList.Add("UseNum");//注册证号
            fieldList.Add("Ingredient");//成分
            fieldList.Add("Manufacturer");//生产单位/供应商
            fieldList.Add("Place");//产地
            fieldList.Add("PYCode");//拼音代码
            fieldList.Add("batchDate");//提前验收单据日期            

            // For each product, shallowProductInfo is taken from ShallowCopy before the property
            // loop. Source values are read from it while writes go to item. Example: with Config
            // <Price checked="1">PrePrice2</Price>, Price is listed and receives the value of
            // PrePrice2 read from shallowProductInfo.
            foreach (var item in list)
            {
                
                //从商品属性列表中去取指定数据，去掉多余字段
                ProductInfo shallowProductInfo = item.ShallowCopy();
                // GetProperties returns public properties, so Goods itself is visited. "Goods" is
                // in fieldList, which keeps the collection unless Config has a Goods element.
                foreach (var property in item.GetType().GetProperties())
                {
                    string propertyName = property.Name;
                    if (fieldList.Contains(propertyName))
                    {
                        // The Config element's text names the source property. When that name does
                        // not exist, GetPropValue logs it and returns an empty string, and
                        // SetPropValue then tries to store that string.
                        var node = ConfigXDoc.Element("Config").Element(propertyName);

                        if (node != null)
                        {
                            SetPropValue(item, propertyName, GetPropValue(shallowProductInfo, node.Value));

                        }
                    }
                    else //不是指定的字段，赋一个固定值，表示无此属性
                    {
                        // The value-type placeholder is always a boxed decimal.
                        // CreateProductInfoXMLText compares decimal fields with decimal.MaxValue
                        // to emit a space.
                        SetPropValue(item, propertyName, property.PropertyType.IsValueType ? (object)decimal.MaxValue : null);
                    }

                    #region Goods集合同样按配置进行换值

                    // This check runs for every property, inside the property loop, and compares
                    // each property type with the runtime type of item.Goods. The goods lines are
                    // therefore processed when the loop reaches a property of that type.
                    // item.Goods must not be null.
                    if (property.PropertyType == item.Goods.GetType())
                    {
                        // Each GoodsInfo follows the same keep, remap or blank rule as its parent
                        // product, again reading sources from a ShallowCopy taken before its own
                        // property loop.
                        foreach (GoodsInfo g in item.Goods)
                        {
                            //Goods集合
                            GoodsInfo goodsInfo = g.ShallowCopy();
                            var goodsPropertys = g.GetType().GetProperties();
                            foreach (var goodsProperty in goodsPropertys)
                            {
                                if (fieldList.Contains(goodsProperty.Name))
                                {
                                    var node = ConfigXDoc.Element("Config").Element(goodsProperty.Name);

                                    if (node != null)
                                    {
                                        object val = null;
                                        // The source name is looked up on the goods line first.
                                        // When GoodsInfo has no property of that name, the value
                                        // comes from the parent product's snapshot instead.
                                        // Example: a Config Price element naming a property that
                                        // exists only on ProductInfo copies the product's value
                                        // into the line's Price.
                                        if (!goodsPropertys.Select(x => x.Name).Contains(node.Value))
                                        {
                                            val = GetPropValue(shallowProductInfo, node.Value);
                                        }
                                        else
                                        {
                                            val = GetPropValue(goodsInfo, node.Value);
                                        }

                                        SetPropValue(g, goodsProperty.Name, val);

                                    }
                                }
                                else
                                {
                                    // Unlisted goods properties receive the same decimal.MaxValue
                                    // or null placeholder as product properties.
                                    SetPropValue(g, goodsProperty.Name, goodsProperty.PropertyType.IsValueType ? (object)decimal.MaxValue : null);
                                }
                            }
                        }
                    }
                    #endregion


                }


            }

        }



        /// <summary>
        /// 通过列名获取指定对象中列名对应的属性值
        /// </summary>
        /// <param name="obj">指定对象（本项目中为商品属性）</param>
        /// <param name="fieldName">列名称</param>
        /// <returns>对应列名的属性值</returns>
        private object GetPropValue(object obj, string fieldName)
        {
            // Reads a public property by name through reflection. A missing name makes GetProperty
            // return null, so the GetValue call throws. That exception, like any other here, is
            // logged with the field name and replaced by an empty string, so the method returns a
            // value in every case.
            object value;

            //该属性在对象中可能缺少，缺少时返回空字符串
            try
            {
                value = obj.GetType().GetProperty(fieldName).GetValue(obj, null);
            }
            catch (Exception ex)
            {

                ILog log = LogHelper.GetLogger();
                log.Caption = fieldName + "   未找到" + ex.Message + ex.StackTrace;
                log.WriteLog(LogType.Error);
                value = "";
            }

            return value;


        }


        /// <summary>
        /// 通过列名设置指定对象中列名对应的属性值
        /// </summary>
        /// <param name="obj">指定对象（本项目中为商品属性）</param>
        /// <param name="fieldName">列名称</param>
        /// <param name="value">对应列名的新属性值</param>
        private void SetPropValue(object obj, string fieldName, object value)
        {
            // Writes a property by name with no catch. A missing property, or a value the
            // property's type cannot hold, throws to the caller. UploadProductInfo logs such a
            // throw, while FZUploadProducts and UploadProductPrice let it propagate before
            // anything is sent.
            obj.GetType().GetProperty(fieldName).SetValue(obj, value, null);


        }


        /// <summary>
        /// 参数转换成Xml P
        /// </summary>
        /// <param name="list">商品列表</param>
        /// <returns>返回XML文档</returns>
        private XDocument CreateProductInfoXMLText(List<ProductInfo> list)
        {
            // Builds one Product element per ProductInfo under a Products root. Null strings
            // become a single space, and decimal fields equal to decimal.MaxValue, the placeholder
            // from ChangeValuesByConfig, also become a space. Every fixed element is present with
            // some text.
            XDocument xDoc = new XDocument(XML_DECLARATION
                      , new XElement("Products"));
            foreach (ProductInfo p in list)
            {
                XElement xProduct = new XElement("Product");
                // PTypeID and ProductNo are written as is, with no null substitution.
                xProduct.Add(new XElement("PTypeID", p.ProductID));
                xProduct.Add(new XElement("ProductNo", p.ProductNo));
                xProduct.Add(new XElement("ProductName", p.ProductName ?? " "));
                xProduct.Add(new XElement("CSPZ", p.CSPZ ?? " "));//生产批准文号
                xProduct.Add(new XElement("Unit", p.Unit ?? " "));
                xProduct.Add(new XElement("BigUnit", p.BigUnit ?? " "));
                xProduct.Add(new XElement("BigUnit2", p.BigUnit2 ?? " "));
                xProduct.Add(new XElement("BigUnit3", p.BigUnit3 ?? " "));
                xProduct.Add(new XElement("UnitRate", p.UnitRate ?? " "));
                xProduct.Add(new XElement("UnitRate2", p.UnitRate2 ?? " "));
                xProduct.Add(new XElement("UnitRate3", p.UnitRate3 ?? " "));
                // Example: a Price of 12.5 is written through decimal.ToString in the current
                // culture, while decimal.MaxValue is written as " ".
                xProduct.Add(new XElement("Price", p.Price == decimal.MaxValue ? " " : p.Price.ToString()));
                xProduct.Add(new XElement("PrePrice1", p.PrePrice1 == decimal.MaxValue ? " " : p.PrePrice1.ToString()));
                xProduct.Add(new XElement("PrePrice2", p.PrePrice2 == decimal.MaxValue ? " " : p.PrePrice2.ToString()));
                xProduct.Add(new XElement("PrePrice3", p.PrePrice3 == decimal.MaxValue ? " " : p.PrePrice3.ToString()));
                xProduct.Add(new XElement("PrePrice4", p.PrePrice4 == decimal.MaxValue ? " " : p.PrePrice4.ToString()));
                xProduct.Add(new XElement("PrePrice5", p.PrePrice5 == decimal.MaxValue ? " " : p.PrePrice5.ToString()));
                xProduct.Add(new XElement("PrePrice6", p.PrePrice6 == decimal.MaxValue ? " " : p.PrePrice6.ToString()));
                xProduct.Add(new XElement("PrePrice7", p.PrePrice7 == decimal.MaxValue ? " " : p.PrePrice7.ToString()));
                xProduct.Add(new XElement("PrePrice8", p.PrePrice8 == decimal.MaxValue ? " " : p.PrePrice8.ToString()));
                xProduct.Add(new XElement("PrePrice9", p.PrePrice9 == decimal.MaxValue ? " " : p.PrePrice9.ToString()));
                xProduct.Add(new XElement("PrePrice10", p.PrePrice10 == decimal.MaxValue ? " " : p.PrePrice10.ToString()));
                xProduct.Add(new XElement("Standard", p.Standard ?? " "));//产品执行的质量标准
                xProduct.Add(new XElement("Type", p.Type ?? " "));
                xProduct.Add(new XElement("Area", p.Area ?? " "));
                xProduct.Add(new XElement("Weight", p.Weight ?? " "));//净重
                xProduct.Add(new XElement("ShortName", p.ShortName ?? " "));
                xProduct.Add(new XElement("PYCode", p.PYCode ?? " "));//拼音代码
                xProduct.Add(new XElement("BarCode", p.BarCode ?? " "));
                xProduct.Add(new XElement("PComment", p.PComment ?? " "));
                xProduct.Add(new XElement("Name", p.Name ?? " "));
                xProduct.Add(new XElement("E_Name", p.E_Name ?? " "));
                xProduct.Add(new XElement("ChymistryName", p.ChymistryName ?? " "));
                xProduct.Add(new XElement("UsefulLifeMonth", p.UsefulLifeMonth ?? " "));
                xProduct.Add(new XElement("PermitNoPeriod", p.PermitNoPeriod ?? " "));
                xProduct.Add(new XElement("PermitNo", p.PermitNo ?? " "));
                xProduct.Add(new XElement("UseNum", p.UseNum ?? " "));
                xProduct.Add(new XElement("Ingredient", p.Ingredient ?? " "));
                xProduct.Add(new XElement("Manufacturer", p.Manufacturer ?? " "));
                xProduct.Add(new XElement("batchDate", p.batchDate ?? " "));
                xProduct.Add(new XElement("Place", p.Place ?? " "));//产地

                // MktPrice, CostPrice and MemberPrice appear only when greater than zero. The
                // decimal.MaxValue placeholder passes that test and is written as a space, while 0
                // or a negative value leaves the element out.
                if (p.MktPrice > 0)
                    xProduct.Add(new XElement("MktPrice", p.MktPrice == decimal.MaxValue ? " " : p.MktPrice.ToString()));
                if (p.CostPrice > 0)
                    xProduct.Add(new XElement("CostPrice", p.CostPrice == decimal.MaxValue ? " " : p.CostPrice.ToString()));
                if (p.MemberPrice > 0)
                    xProduct.Add(new XElement("MemberPrice", p.MemberPrice == decimal.MaxValue ? " " : p.MemberPrice.ToString()));

                // Goods lines carry only number, name, price, colour, size and barcode. ColorName
                // and SizeName are written as ColorText and SizeText. p.Goods must not be null.
                XElement xGoods = new XElement("Goods");
                foreach (GoodsInfo g in p.Goods)
                {
                    XElement xGood = new XElement("Good");
                    xGood.Add(new XElement("ProductNo", g.ProductNo));
                    xGood.Add(new XElement("ProductName", g.ProductName ?? " "));
                    xGood.Add(new XElement("Price", g.Price == decimal.MaxValue ? " " : g.Price.ToString()));
                    xGood.Add(new XElement("ColorText", g.ColorName ?? " "));
                    xGood.Add(new XElement("SizeText", g.SizeName ?? " "));
                    xGood.Add(new XElement("BarCode", g.BarCode ?? " "));
                    xGoods.Add(xGood);
                }
                xProduct.Add(xGoods);

                // The product is appended only after its Goods block is complete.
                xDoc.Root.Add(xProduct);
            }

            return xDoc;

        }

        /// <summary>
        /// 重置分类编码P
        /// </summary>
        /// <param name="classids">以英文逗号相隔的分类ID</param>
        /// <returns>成功 1 失败-1</returns>
        public string ResetProductClass(string classids)
        {
            // classids is formatted into the element text without escaping, so it must already be
            // valid XML content. For example "3,7" gives <classids>3,7</classids>.
            string reqstr = "<classids>{0}</classids>";
            reqstr = string.Format(reqstr, classids);

            return TryAndLog("ResetProductClass", new Dictionary<string, string>()
              {
                  { "xml", reqstr}                 
              });
        }

        #region FZ 上传商品
        /// <summary>
        /// Same flow as UploadProductInfo with a different action name. Here an exception from
        /// ChangeValuesByConfig is not caught and stops the upload before anything is sent.
        /// </summary>
        public string FZUploadProducts(List<ProductInfo> list)
        {
            //传进来的时候已经加了前缀
            ChangeValuesByConfig(list);

            return TryAndLog("FZUploadProductInfo", new Dictionary<string, string>()
              {
                  { "xml", CreateProductInfoXMLText(list).ToString(SaveOptions.DisableFormatting) }
              });
        }
        #endregion

        /// <summary>
        /// 上传商品价格
        /// </summary>
        /// <param name="list">商品价格参数列表</param>
        /// <returns>上传是否成功</returns>
        public string UploadProductPrice(List<ProductInfo> list)
        {
            // The config remap runs first, so unlisted decimal fields such as Price may hold
            // decimal.MaxValue. This builder writes decimals directly, so such a field is sent as
            // the full number, not as a space.
            ChangeValuesByConfig(list);
            // Each Good line repeats the parent's PrePrice1 to PrePrice10 and CostPrice. Only
            // ProductNo, ProductName, Price and BarCode come from the goods line itself. MktPrice
            // and MemberPrice are left out unless positive, and a null BarCode becomes a space.
            XDocument xDoc = new XDocument(XML_DECLARATION
                , new XElement("Products"
                    , from li in list
                      select
                      (object)new XElement("Product"
                          , new XElement("PTypeID", li.ProductID)
                          , new XElement("ProductNo", li.ProductNo)
                          , new XElement("ProductName", li.ProductName)
                          , new XElement("Price", li.Price)
                          , new XElement("PrePrice1", li.PrePrice1)
                          , new XElement("PrePrice2", li.PrePrice2)
                          , new XElement("PrePrice3", li.PrePrice3)
                          , new XElement("PrePrice4", li.PrePrice4)
                          , new XElement("PrePrice5", li.PrePrice5)
                          , new XElement("PrePrice6", li.PrePrice6)
                          , new XElement("PrePrice7", li.PrePrice7)
                          , new XElement("PrePrice8", li.PrePrice8)
                          , new XElement("PrePrice9", li.PrePrice9)
                          , new XElement("PrePrice10", li.PrePrice10)
                          , li.MktPrice > 0 ? new XElement("MktPrice", li.MktPrice) : null
                          , li.MemberPrice > 0 ? new XElement("MemberPrice", li.MemberPrice) : null
                          , new XElement("BarCode", li.BarCode ?? " ")
                          , new XElement("CostPrice", li.CostPrice)
                          , new XElement("Goods"
                              , from g in li.Goods
                                select
                                (object)new XElement("Good"
                                    , new XElement("ProductNo", g.ProductNo)
                                    , new XElement("ProductName", g.ProductName)
                                    , new XElement("Price", g.Price)
                                    , new XElement("PrePrice1", li.PrePrice1)
                                    , new XElement("PrePrice2", li.PrePrice2)
                                    , new XElement("PrePrice3", li.PrePrice3)
                                    , new XElement("PrePrice4", li.PrePrice4)
                                    , new XElement("PrePrice5", li.PrePrice5)
                                    , new XElement("PrePrice6", li.PrePrice6)
                                    , new XElement("PrePrice7", li.PrePrice7)
                                    , new XElement("PrePrice8", li.PrePrice8)
                                    , new XElement("PrePrice9", li.PrePrice9)
                                    , new XElement("PrePrice10", li.PrePrice10)
                                    , new XElement("CostPrice", li.CostPrice)
                                    , new XElement("BarCode", g.BarCode ?? " ")
                                )
                            )
                      )
                    )
                );

            return TryAndLog("UploadProductPriceInfo", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting) }
              });
        }

        /// <summary>
        /// 删除产品信息 P
        /// </summary>
        /// <param name="list">产品列表</param>
        /// <returns>商城的接口处理结果</returns>
        public string DeleteProducts(List<ProductInfo> list)
        {
            // Each product is sent with Status 0 to UploadProductInfo_Del. The Goods block is left
            // out when Goods is null; otherwise it lists each line's PTypeID and ProductNo.
            XDocument xDoc = new XDocument(XML_DECLARATION, new XElement("Products"
                , from li in list
                  select
                    (object)new XElement("Product", new XElement("ProductNo", li.ProductNo)
                        , new XElement("PTypeID", li.ProductID), new XElement("Status", 0)
                        , li.Goods == null ? null : new XElement("Goods"
                            , from sl in li.Goods
                              select
                              (object)new XElement("Good", new XElement("PTypeID", sl.ProductID), new XElement("ProductNo", sl.ProductNo)))
                        )));

            return TryAndLog("UploadProductInfo_Del", new Dictionary<string, string>()
              {
                  {"xml",xDoc.ToString(SaveOptions.DisableFormatting)}
              });

        }

        #endregion

        #region 促销价格
        /// <summary>
        /// 新增促销价格 P
        /// </summary>
        /// <param name="list">促销价格列表</param>
        /// <returns>上传成功的促销价格列表</returns>
        public List<PriceTrack> UpLoadPriceTrack(List<PriceTrack> list)
        {
            // Returns the subset of the input list the shop accepted, or null on any failure,
            // including exceptions that are caught and logged below.
            try
            {
                // SalePrice is parsed in the current culture and re-formatted to two decimals, so
                // "8.5" is sent as "8.50". Non-numeric text throws inside the try and the method
                // returns null.
                XDocument xDoc = new XDocument(XML_DECLARATION
                    , new XElement("PriceTracks"
                        , from li in list
                          select
                          (object)new XElement("PriceTrack"
                              , new XElement("PtypeID", li.PtypeID)
                              , new XElement("ProductNo", li.ProductNo)
                              , new XElement("BtypeID", li.BtypeID)
                              , new XElement("BUserCode", li.BUserCode)
                              , new XElement("SalePrice", decimal.Parse(li.SalePrice).ToString("0.00"))
                              , new XElement("Stypeid", li.Stypeid)
                              , new XElement("UnitID", li.UnitID)
                              , new XElement("UnitRate", li.UnitRate)
                              , new XElement("UnitName", li.UnitName)
                          )
                        )
                );

                string XMLResult = TryAndLog("UpLoadPriceTrack", new Dictionary<string, string>()
                {
                    { "xml", xDoc.ToString(SaveOptions.DisableFormatting) }
                });

                XDocument xRetDoc = null;
                // A reply that parses but contains ErrorCode anywhere is treated as a failure and
                // logged.
                if (XmlHelper.TryParse(XMLResult, out xRetDoc) && XMLResult.IndexOf("ErrorCode") < 0)
                {
                    // Joins RetPriceTrack rows to the input on RetPtypeID equal to PtypeID and
                    // keeps those with Status "0". An input matched by several reply rows appears
                    // once per match, and several inputs sharing one PtypeID all match the same
                    // row.
                    var infos = from pt in xRetDoc.Descendants("RetPriceTrack")
                                join li in list
                                on pt.Element("RetPtypeID").Value equals li.PtypeID
                                where pt.Element("Status").Value == "0"
                                select li;

                    return infos.ToList();
                }
                else
                {
                    WriteLog("Winform服务之UpLoadPriceTrack出错", "获取回写回来的XML:" + XMLResult, LogType.Error);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog("Winform服务之UpLoadPriceTrack出错", ex.Message + "\r\n" + ex.StackTrace, LogType.Error);
            }

            return null;
        }

        /// <summary>
        /// 删除促销价格
        /// </summary>
        /// <param name="list">促销价格列表</param>
        /// <returns>删除成功的促销价格列表</returns>
        public List<PriceTrack> DeletePriceTrack(List<PriceTrack> list)
        {
            // Same shape as UpLoadPriceTrack, except SalePrice is sent as given, an empty UnitID
            // becomes "0", an empty UnitRate becomes "1", and every row carries Status "0".
            try
            {
                XDocument xDoc = new XDocument(XML_DECLARATION
                    , new XElement("PriceTracks"
                        , from ptID in list
                          select
                          (object)new XElement("PriceTrack"
                              , new XElement("PtypeID", ptID.PtypeID)
                              , new XElement("ProductNo", ptID.ProductNo)
                              , new XElement("BtypeID", ptID.BtypeID)
                              , new XElement("BUserCode", ptID.BUserCode)
                              , new XElement("SalePrice", ptID.SalePrice)
                              , new XElement("Stypeid", ptID.Stypeid)
                              , new XElement("UnitID", string.IsNullOrEmpty(ptID.UnitID) ? "0" : ptID.UnitID)
                              , new XElement("UnitRate", string.IsNullOrEmpty(ptID.UnitRate) ? "1" : ptID.UnitRate)
                              , new XElement("UnitName", ptID.UnitName)
                              , new XElement("Status", "0")
                          )
                        )
                );

                string result = TryAndLog("DeletePriceTrack", new Dictionary<string, string>()
                  {
                      { "xml", xDoc.ToString(SaveOptions.DisableFormatting) }                      
                  });

                XDocument xRetDoc = null;
                // Same failure test as the upload: unparsable text or any ErrorCode substring
                // leads to logging and null.
                if (XmlHelper.TryParse(result, out xRetDoc) && result.IndexOf("ErrorCode") < 0)
                {
                    // The reply here uses PriceTrack and PtypeID, and success means Status "1",
                    // unlike the "0" that UpLoadPriceTrack accepts.
                    var infos = from pt in xRetDoc.Descendants("PriceTrack")
                                join li in list
                                on pt.Element("PtypeID").Value equals li.PtypeID
                                where pt.Element("Status").Value == "1"
                                select li;

                    return infos.ToList();
                }
                else
                {
                    WriteLog("Winform服务之DeletePriceTrack出错", "获取回写回来的XML:" + result, LogType.Error);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog("Winform服务之DeletePriceTrack出错", ex.Message + "\r\n" + ex.StackTrace, LogType.Error);
            }

            return null;
        }

        /// <summary>
        /// 同步限时促销价格
        /// </summary>
        /// <param name="list">促销价格对象列表</param>
        /// <returns >商城状态</returns>
        public List<CXPrice> UpLoadCXPrice(List<CXPrice> list)
        {
            try
            {
                // StartDate and EndDate are written through ToString, so their text follows the
                // default format of the property type.
                XDocument xDoc = new XDocument(XML_DECLARATION
                    , new XElement("CXPrices"
                        , from li in list
                          select
                          (object)new XElement("CXPrice", new XElement("PtypeID", li.PtypeID)
                              , new XElement("ProductNo", li.ProductNo)
                              , new XElement("BtypeID", li.BtypeID)
                              , new XElement("BUserCode", li.BUserCode)
                              , new XElement("StartDate", li.StartDate.ToString())
                              , new XElement("EndDate", li.EndDate.ToString())
                              , new XElement("PromotePrice", li.PromotePrice)
                          )
                        )
                );

                string result = TryAndLog("UpLoadCXPrice", new Dictionary<string, string>()
                  {
                      {  "xml", xDoc.ToString(SaveOptions.DisableFormatting)  }                       
                  });

                XDocument xRetDoc = null;
                // An unparsable reply or one containing ErrorCode is logged and gives null.
                if (XmlHelper.TryParse(result, out xRetDoc) && result.IndexOf("ErrorCode") < 0)
                {
                    // Accepted rows are RetCXPrice elements with Status "1", joined to inputs by
                    // RetPtypeID. The join multiplicity works the same way as in UpLoadPriceTrack.
                    var infos = from pt in xRetDoc.Descendants("RetCXPrice")
                                join li in list
                                on pt.Element("RetPtypeID").Value equals li.PtypeID
                                where pt.Element("Status").Value == "1"
                                select li;

                    return infos.ToList();
                }
                else
                {
                    WriteLog("Winform服务之UpLoadCXPrice出错", "获取回写回来的XML:" + result, LogType.Error);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog("Winform服务之UpLoadCXPrice出错", ex.Message + "\r\n" + ex.StackTrace, LogType.Error);
            }

            return null;
        }
        #endregion

        #region 订单


        /// <summary>
        /// 上传用户预存款
        /// </summary>
        /// <param name="list">预收款单列表</param>
        /// <returns>商城的接口处理结果</returns>
        public string UpLoadUserPrestoreMoney(List<PrestoreMoney> list)
        {
            // One PrestoreMoney element per bill, with total sent as totalmoney. The raw reply is
            // what ReBackUserPrestoreMoney parses.
            XDocument xDoc = new XDocument(XML_DECLARATION
                      , new XElement("PrestoreMoneys"
                          , from li in list
                            select
                            (object)new XElement("PrestoreMoney"
                            , new XElement("BtypeID", li.BtypeID)
                            , new XElement("BillCode", li.BillCode)
                            , new XElement("totalmoney", li.total)
                            , new XElement("checkTime", li.checkTime)
                            , new XElement("EcsPayID", li.EcsPayID)
                            , new XElement("EcsPayName", li.EcsPayName)
                            , new XElement("ID", li.ID)
                            )
                      )
              );


            return TryAndLog("UpLoadUserPrestoreMoney", new Dictionary<string, string>()
            {
                { "xml", xDoc.ToString(SaveOptions.DisableFormatting) }
            });
        }

        /// <summary>
        /// 上传批发用户预存款
        /// </summary>
        /// <param name="list">预收款单列表</param>
        /// <returns>商城的接口处理结果</returns>
        public string UpLoadVipUserPrestoreMoney(List<PrestoreMoney> list)
        {
            // Same XML as UpLoadUserPrestoreMoney, posted to the Vip action. The two paths differ
            // further only in the UserType their ReBack methods store.
            XDocument xDoc = new XDocument(XML_DECLARATION
                      , new XElement("PrestoreMoneys"
                          , from li in list
                            select
                            (object)new XElement("PrestoreMoney"
                            , new XElement("BtypeID", li.BtypeID)
                            , new XElement("BillCode", li.BillCode)
                            , new XElement("totalmoney", li.total)
                            , new XElement("checkTime", li.checkTime)//支付日期
                            , new XElement("EcsPayID", li.EcsPayID)
                            , new XElement("EcsPayName", li.EcsPayName)
                            , new XElement("ID", li.ID)
                            )
                      )
              );

            return TryAndLog("UpLoadVipUserPrestoreMoney", new Dictionary<string, string>()
            {
                { "xml" ,xDoc.ToString(SaveOptions.DisableFormatting) }               
            });
        }

        /// <summary>
        /// 预收款回写方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li">用原先传过来的list</param>
        /// <param name="XMLResult"></param>
        public void ReBackUserPrestoreMoney(IDataBase db, List<PrestoreMoney> li, string XMLResult)
        {
            // For each UserPrestoreMoney element in the reply, finds the sent bill whose ID equals
            // BillCode. It then inserts a new EcShopUserBalanceMoney row, or, when one already
            // exists for that BalanceNumber, updates the status and appends the new failure
            // reason. All seven child elements are required.
            XDocument xDoc = XDocument.Parse(XMLResult, LoadOptions.PreserveWhitespace);

            foreach (XElement x in xDoc.Descendants("UserPrestoreMoney"))
            {
                string BillCode = x.Element("BillCode").Value;
                string BtypeID = x.Element("BtypeID").Value;
                string Status = x.Element("Status").Value;
                string FailureReasons = x.Element("FailureReasons").Value;
                string UserCode = x.Element("UserCode").Value;
                string UserName = x.Element("UserName").Value;
                string EcsPayID = x.Element("EcsPayID").Value;

                // The match uses the sent bill's ID, not a BillCode field. The insert branch reads
                // info's EcsPayName, total, checkTime and StypeID, so a reply row with no matching
                // ID throws there.
                var info = li.Find(_ => _.ID == BillCode);


                // BalanceNumber must be set on db before the lookup. Each branch below sets it
                // again together with its own parameters before its statement.
                db.AddInParam("BalanceNumber", BillCode);
                var retval = db.GetDataTable("select ID,FailureReasons from EcShopUserBalanceMoney where BalanceNumber=@BalanceNumber");
                // No existing row for this BalanceNumber means a first report, which is inserted
                // with UserType "1" and Type "1".
                if (retval == null || retval.Rows.Count <= 0)
                {
                    db.AddInParam("BtypeID", BtypeID);
                    db.AddInParam("UserCode", UserCode);
                    db.AddInParam("UserName", UserName);
                    db.AddInParam("UserType", "1");
                    db.AddInParam("BalanceNumber", BillCode);
                    db.AddInParam("Type", "1");
                    // Built from the sent bill. For example pay name "Cash" and total 100 give
                    // "ERP预收款单金额变动,Cash:100元.".
                    db.AddInParam("Description", "ERP预收款单金额变动," + info.EcsPayName + ":" + info.total + "元.");
                    db.AddInParam("Comment", "ERP导入商城预收款单");
                    db.AddInParam("Money", info.total);
                    db.AddInParam("CreateTime", info.checkTime);
                    db.AddInParam("IsSuccess", Status);
                    db.AddInParam("FailureReasons", FailureReasons);
                    db.AddInParam("StypeID", info.StypeID);
                    db.AddInParam("AtypeId", EcsPayID);
                    db.AddInParam("UpdateTime", DateTime.Now);

                    // BtypeID goes into the Btype column, IsSuccess receives the reply's Status
                    // text, and AtypeId receives the reply's EcsPayID.
                    bool IsSeccess = db.ExecSQL(@"insert into EcShopUserBalanceMoney(
                                                                Btype,
                                                                UserCode,
                                                                UserName,
                                                                UserType,
                                                                BalanceNumber,
                                                                Type,
                                                                Description,
                                                                Comment,
                                                                Money,
                                                                CreateTime,
                                                                IsSuccess,
                                                                FailureReasons,
                                                                StypeID,
                                                                AtypeId,
                                                                UpdateTime
                                                                )
                                                                values(
                                                                @BtypeID,
                                                                @UserCode,
                                                                @UserName,
                                                                @UserType,
                                                                @BalanceNumber,
                                                                @Type,
                                                                @Description,
                                                                @Comment,
                                                                @Money,
                                                                @CreateTime,
                                                                @IsSuccess,
                                                                @FailureReasons,
                                                                @StypeID,
                                                                @AtypeId,
                                                                @UpdateTime
                                                                )");
                }
                else
                {
                    db.AddInParam("BalanceNumber", BillCode);
                    db.AddInParam("IsSuccess", Status);
                    // Appends rather than replaces: a stored "A" plus a new "B" becomes "A,B", and
                    // a NULL stored value gives ",B".
                    db.AddInParam("FailureReasons", retval.Rows[0]["FailureReasons"] + "," + FailureReasons);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    bool IsSeccess = db.ExecSQL("update EcShopUserBalanceMoney set IsSuccess=@IsSuccess,FailureReasons=@FailureReasons,UpdateTime=@UpdateTime where BalanceNumber=@BalanceNumber");
                }
            }
        }

        /// <summary>
        /// 批发预收款回写方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li">用原先传过来的list</param>
        /// <param name="XMLResult"></param>
        public void ReBackVipUserPrestoreMoney(IDataBase db, List<PrestoreMoney> li, string XMLResult)
        {
            // Same flow as ReBackUserPrestoreMoney. The only difference is that the inserted
            // UserType is "0".
            XDocument xDoc = XDocument.Parse(XMLResult, LoadOptions.PreserveWhitespace);

            foreach (XElement x in xDoc.Descendants("UserPrestoreMoney"))
            {
                string BillCode = x.Element("BillCode").Value;
                string BtypeID = x.Element("BtypeID").Value;
                string Status = x.Element("Status").Value;
                string FailureReasons = x.Element("FailureReasons").Value;
                string UserCode = x.Element("UserCode").Value;
                string UserName = x.Element("UserName").Value;

                string EcsPayID = x.Element("EcsPayID").Value;

                var info = li.Find(_ => _.ID == BillCode);

                db.AddInParam("BalanceNumber", BillCode);
                var retval = db.GetDataTable("select ID,FailureReasons from EcShopUserBalanceMoney where BalanceNumber=@BalanceNumber");
                if (retval == null || retval.Rows.Count <= 0)
                {
                    db.AddInParam("BtypeID", BtypeID);
                    db.AddInParam("UserCode", UserCode);
                    db.AddInParam("UserName", UserName);
                    // UserType "0" here, against "1" in the retail version.
                    db.AddInParam("UserType", "0");
                    db.AddInParam("BalanceNumber", BillCode);
                    db.AddInParam("Type", "1");
                    db.AddInParam("Description", "ERP预收款单金额变动," + info.EcsPayName + ":" + info.total + "元.");
                    db.AddInParam("Comment", "ERP导入商城预收款单");
                    db.AddInParam("Money", info.total);
                    db.AddInParam("CreateTime", info.checkTime);
                    db.AddInParam("IsSuccess", Status);
                    db.AddInParam("FailureReasons", FailureReasons);
                    db.AddInParam("StypeID", info.StypeID);
                    db.AddInParam("AtypeId", EcsPayID);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    bool IsSeccess = db.ExecSQL(@"insert into EcShopUserBalanceMoney(
                                                                Btype,
                                                                UserCode,
                                                                UserName,
                                                                UserType,
                                                                BalanceNumber,
                                                                Type,
                                                                Description,
                                                                Comment,
                                                                Money,
                                                                CreateTime,
                                                                IsSuccess,
                                                                FailureReasons,
                                                                StypeID,
                                                                AtypeId,
                                                                UpdateTime
                                                                )
                                                                values(
                                                                @BtypeID,
                                                                @UserCode,
                                                                @UserName,
                                                                @UserType,
                                                                @BalanceNumber,
                                                                @Type,
                                                                @Description,
                                                                @Comment,
                                                                @Money,
                                                                @CreateTime,
                                                                @IsSuccess,
                                                                @FailureReasons,
                                                                @StypeID,
                                                                @AtypeId,
                                                                @UpdateTime
                                                                )");
                }
                else
                {
                    db.AddInParam("BalanceNumber", BillCode);
                    db.AddInParam("IsSuccess", Status);
                    db.AddInParam("FailureReasons", retval.Rows[0]["FailureReasons"] + "," + FailureReasons);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    bool IsSeccess = db.ExecSQL("update EcShopUserBalanceMoney set IsSuccess=@IsSuccess,FailureReasons=@FailureReasons,UpdateTime=@UpdateTime where BalanceNumber=@BalanceNumber");
                }
            }
        }

        /// <summary>
        /// 删除商城盘点数据
        /// </summary>
        /// <returns>商城的接口处理结果</returns>
        public string DeleteShopStockCounts()
        {
            // Sends only an empty lastsynctime and returns the raw reply.
            var xmlStr = TryAndLog("DeleteShopStockCounts", new Dictionary<string, string>(){
                { "lastsynctime", ""}
            });


                return xmlStr;

         }
        /// <summary>
        /// 取消批发会员预存款
        /// </summary>
        /// <returns>预收款金额变动单列表（已弃用）</returns>
        public List<WebUserChargeLog> GetVipUserPrestoreMoney()
        {
            // Same guard and field mapping as GetUserPrestoreMoney, for the Vip action. Empty text
            // or "fail" gives null.
            string strXML = TryAndLog("GetVipUserPrestoreMoney", new Dictionary<string, string>()
            {
                { "lastsynctime",DateTime.Now.ToString()}
            });

            if (!ValidationHelper.IsNullOrEmpty(strXML) && strXML != "fail")
            {
                return (from trade in XDocument.Parse(strXML).Descendants("Trade")
                        select new WebUserChargeLog
                        {
                            UID = trade.Element("UID").Value,             //此用户的一次性完善资料
                            UserID = trade.Element("UserID").Value,       //此用会员id
                            UserCode = trade.Element("UserCode").Value,   //此用户账户
                            UserName = trade.Element("UserName").Value,   //此用户名称
                            UserType = trade.Element("UserType").Value,   //此用户会员类型  0普通用户  1批发用户
                            BMoney = trade.Element("Money").Value,        //使用的总资金

                            Description = trade.Element("Description").Value,//变动描述   
                            BtypeID = trade.Element("Btypeid").Value,        //往来单位Btypeid   
                            PayTypeNumber = trade.Element("PayTypeNumber").Value,
                            Createtime = ConvertHelper.ToDateTime(trade.Element("Createtime").Value)

                        }).ToList();
            }
            return null;
        }
        #endregion

        #region 上传营销方式
        public string UpLoadBusinessScope(List<BusinessScopeInfo> list)
        {
            // One BusinessScope element per entry. The raw reply is what ReBackBusinessScope
            // parses.
            XDocument xDoc = new XDocument(XML_DECLARATION
                     , new XElement("BusinessScopes"
                         , from li in list
                           select
                           (object)new XElement("BusinessScope"
                         , new XElement("LtypeID", li.LtypeID)
                         , new XElement("Code", li.Code)
                         , new XElement("Name", li.Name)
                         , new XElement("TypeCode", li.TypeCode)
                         , new XElement("TypeName", li.TypeName)
                         )
                     )
             );


            return TryAndLog("UpLoadBusinessScope", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting) }
               
              });
        }

        public void ReBackBusinessScope(IDataBase db, List<BusinessScopeInfo> userList, string XMLResult)
        {
            // Reply rows with Status "0" are skipped. For every other row, the sent entry with the
            // same LtypeID is found and EcShopBusinessScope is inserted or updated, keyed by
            // LtypeID.
            XDocument xDoc = XDocument.Parse(XMLResult, LoadOptions.PreserveWhitespace);
            foreach (XElement x in xDoc.Descendants("BusinessScope"))
            {
                var LtypeID = x.Element("LtypeID").Value;
                var Status = x.Element("Status").Value;
                if (Status != "0")//ERP这边提示失败的不再返回
                {
                    // The sent entry supplies Code, Name, TypeCode and TypeName, so a reply
                    // LtypeID with no match throws when those are read.
                    var info = userList.Find(_ => _.LtypeID == LtypeID);

                    db.AddInParam("LtypeID", LtypeID);
                    // An empty string from GetString selects the insert; any other value selects
                    // the update.
                    var id = db.GetString("select ID from EcShopBusinessScope where LtypeID=@LtypeID");
                    db.AddInParam("LtypeID", LtypeID);
                    db.AddInParam("Code", info.Code);
                    db.AddInParam("Name", info.Name);
                    db.AddInParam("TypeCode", info.TypeCode);
                    db.AddInParam("TypeName", info.TypeName);
                    // CreateTime is used only by the insert; the update sets UpdateTime alone.
                    db.AddInParam("CreateTime", DateTime.Now);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    if (id == "")
                    {
                        db.ExecSQL(@"
                    INSERT INTO [EcShopBusinessScope] ([LtypeID],[Code],[Name],[TypeCode],[TypeName],[CreateTime],[UpdateTime]) 
                           VALUES (@LtypeID,@Code,@Name,@TypeCode,@TypeName,@CreateTime,@UpdateTime);
                         ");
                    }
                    else
                    {
                        db.ExecSQL(@" Update [EcShopBusinessScope] 
                                      set Code=@Code,Name=@Name,TypeCode=@TypeCode,TypeName=@TypeName,UpdateTime=@UpdateTime
                                      where LtypeID=@LtypeID
                        ");
                    }
                }
            }
        }

        #endregion

        #region 上传积分
        public string UpLoadUserIntegral(List<UserInfo> list)
        {
            // Sends BtypeID, UserCode and the points Difference for each user.
            XDocument xDoc = new XDocument(XML_DECLARATION
                     , new XElement("UserIntegrals"
                         , from li in list
                           select
                           (object)new XElement("UserIntegral"
                         , new XElement("BtypeID", li.UserID)
                         , new XElement("UserCode", li.UserCode)
                         , new XElement("Difference", li.Difference)
                         )
                     )
             );

            return TryAndLog("UpLoadUserIntegral", new Dictionary<string, string>()
              {
                  {  "xml", xDoc.ToString(SaveOptions.DisableFormatting) }
              });
        }

        public void ReBackUserIntegral(IDataBase db, List<UserInfo> userList, string XMLResult)
        {
            // For each reply row not marked Status "0", EcShopIntegral is inserted or updated by
            // cardID, and an EcShopIntegralLog row is appended in both branches. Example: before
            // 100, after 130 and difference 30 sets integral to 130 and logs 100, 130 and 30.
            XDocument xDoc = XDocument.Parse(XMLResult, LoadOptions.PreserveWhitespace);
            foreach (XElement x in xDoc.Descendants("UserIntegral"))
            {
                var btypeID = x.Element("BtypeID").Value;
                var Status = x.Element("Status").Value;
                if (Status != "0")//ERP这边提示失败的不再返回
                {
                    // Matches the sent UserInfo whose UserID equals the reply's BtypeID. That
                    // entry provides the name, card type and integral values used below.
                    var info = userList.Find(_ => _.UserID == btypeID);

                    // The lookup parameter is named btypeID, while the writes use cardID; both
                    // carry the same value.
                    db.AddInParam("btypeID", btypeID);
                    var id = db.GetString("select ID from EcShopIntegral where cardID=@btypeID");
                    db.AddInParam("cardID", btypeID);
                    db.AddInParam("userCode", info.UserCode);
                    db.AddInParam("userName", info.UserName);
                    db.AddInParam("cardTypeID", info.UserCardTypeID);
                    db.AddInParam("cardTypeName", info.UserCardType);
                    db.AddInParam("beforeIntegral", info.BeforeIntegral);
                    db.AddInParam("afterIntegral", info.AfterIntegral);
                    db.AddInParam("difference", info.Difference);
                    db.AddInParam("createTime", DateTime.Now);
                    db.AddInParam("updateTime", DateTime.Now);
                    if (id == "")
                    {
                        // Two statements in one ExecSQL call. The balance row stores afterIntegral
                        // as its integral, and the log keeps before, after and difference.
                        db.ExecSQL(@"
                         INSERT INTO [EcShopIntegral] 
                                     ([cardID], [userCode], [userName], [cardTypeID], [cardTypeName], [integral], [createTime], [updateTime])
                              VALUES (@cardID,@userCode,@userName,@cardTypeID,@cardTypeName,@afterIntegral,@createTime,@updateTime);
                       INSERT INTO [EcShopIntegralLog] 
                                     ([cardID], [userCode], [beforeIntegral], [afterIntegral], [difference], [createTime]) 
                              VALUES (@cardID,@userCode,@beforeIntegral,@afterIntegral,@difference,@createTime);");
                    }
                    else
                    {
                        // An existing card only has its integral and updateTime changed; name and
                        // card type are not updated.
                        db.ExecSQL(@"update [EcShopIntegral] set integral=@afterIntegral,updateTime=@updateTime where cardID=@cardID;
                       INSERT INTO [EcShopIntegralLog] 
                                     ([cardID], [userCode], [beforeIntegral], [afterIntegral], [difference], [createTime]) 
                              VALUES (@cardID,@userCode,@beforeIntegral,@afterIntegral,@difference,@createTime);
                        ");
                    }
                }
            }
        }
        #endregion

        #region 上传客户营销方式
        public string UpLoadCustomerBusinessScope(List<BusinessScopeRelation> list)
        {
            // Relations are sent with their Record code. ReBackCustomerBusinessScope later reads
            // that code from the sent list, not from the reply.
            XDocument xDoc = new XDocument(XML_DECLARATION
                     , new XElement("BusinessScopeRelations"
                         , from li in list
                           select
                           (object)new XElement("BusinessScopeRelation"
                         , new XElement("TypeID", li.TypeID)
                         , new XElement("Rec", li.Rec)
                         , new XElement("PtypeClassID", li.PtypeClassID)
                         , new XElement("Record", li.Record)
                         )
                     )
             );

            return TryAndLog("UpLoadCustomerBusinessScope", new Dictionary<string, string>()
              {
                  {  "xml", xDoc.ToString(SaveOptions.DisableFormatting) }                
              });
        }

        public void ReBackCustomerBusinessScope(IDataBase db, List<BusinessScopeRelation> userList, string XMLResult)
        {
            // Rec and PtypeClassID are parsed as int, and a non-numeric value throws. For rows not
            // marked Status "0", the sent relation matching both values decides the action: Record
            // 1 inserts a link row, 3 deletes it, and any other code writes nothing.
            XDocument xDoc = XDocument.Parse(XMLResult, LoadOptions.PreserveWhitespace);
            foreach (XElement x in xDoc.Descendants("BusinessScopeRelation"))
            {
                var iRec = int.Parse(x.Element("Rec").Value);
                var iPtypeClassID = int.Parse(x.Element("PtypeClassID").Value);
                var Status = x.Element("Status").Value;
                if (Status != "0")//ERP这边提示失败的不再返回
                {
                    var info = userList.Find(_ => _.Rec == iRec && _.PtypeClassID == iPtypeClassID);

                    db.AddInParam("BRec", info.Rec);
                    db.AddInParam("PtypeClassID", info.PtypeClassID);
                    db.AddInParam("CreateTime", DateTime.Now);
                    if (info.Record == 1)//1--insert
                    {
                        db.ExecSQL(@"INSERT INTO [EcShopCustomerBusinessScope] ([BRec], [PtypeClassID], [CreateTime])
                                     VALUES (@BRec,@PtypeClassID,@CreateTime);");
                    }
                    else if (info.Record == 3)  //3--delete
                    {
                        // Removes every row matching both BRec and PtypeClassID, so duplicate link
                        // rows are removed together.
                        db.ExecSQL(" delete EcShopCustomerBusinessScope where BRec=@BRec and PtypeClassID=@PtypeClassID");
                    }
                }
            }
        }
        #endregion

        #region 上传商品营销方式
        public string UpLoadProductBusinessScope(List<BusinessScopeRelation> list)
        {
            // Same XML layout as the customer version, posted to the product action.
            XDocument xDoc = new XDocument(XML_DECLARATION
                     , new XElement("BusinessScopeRelations"
                         , from li in list
                           select
                           (object)new XElement("BusinessScopeRelation"
                         , new XElement("TypeID", li.TypeID)
                         , new XElement("Rec", li.Rec)
                         , new XElement("PtypeClassID", li.PtypeClassID)
                         , new XElement("Record", li.Record)
                         )
                     )
             );

            return TryAndLog("UpLoadProductBusinessScope", new Dictionary<string, string>()
              {
                  {  "xml", xDoc.ToString(SaveOptions.DisableFormatting) }                  
              });
        }

        public void ReBackProductBusinessScope(IDataBase db, List<BusinessScopeRelation> userList, string XMLResult)
        {
            // Same as ReBackCustomerBusinessScope, but it writes EcShopProductBusinessScope with
            // the PRec column.
            XDocument xDoc = XDocument.Parse(XMLResult, LoadOptions.PreserveWhitespace);
            foreach (XElement x in xDoc.Descendants("BusinessScopeRelation"))
            {
                var iRec = int.Parse(x.Element("Rec").Value);
                var iPtypeClassID = int.Parse(x.Element("PtypeClassID").Value);
                var Status = x.Element("Status").Value;
                if (Status != "0")//ERP这边提示失败的不再返回
                {
                    var info = userList.Find(_ => _.Rec == iRec && _.PtypeClassID == iPtypeClassID);

                    db.AddInParam("PRec", info.Rec);
                    db.AddInParam("PtypeClassID", info.PtypeClassID);
                    db.AddInParam("CreateTime", DateTime.Now);
                    if (info.Record == 1)//1--insert
                    {
                        db.ExecSQL(@"INSERT INTO [EcShopProductBusinessScope] ([PRec], [PtypeClassID], [CreateTime])
                                     VALUES (@PRec,@PtypeClassID,@CreateTime);");
                    }
                    else if (info.Record == 3)  //3--delete
                    {
                        db.ExecSQL(" delete EcShopProductBusinessScope where PRec=@PRec and PtypeClassID=@PtypeClassID");
                    }
                }
            }
        }
        #endregion

        #region 获取商城账户数上限
        /// <summary>
        /// 获取商城账户数上限
        /// </summary>
        /// <returns>单商城账户数上限结果</returns>
        public UserCount GetUserCount()
        {
            // Sends an empty lastsynctime. Returns null when the reply is not XML or when
            // UserCounts holds just the text "0".
            String strXML = TryAndLog("GetUserCount", new Dictionary<string, string>(){
                { "lastsynctime",""}
            });

            XDocument xDoc = null;
            if (XmlHelper.TryParse(strXML, out xDoc))
            {
                // Value is the combined text of UserCounts and all its descendants, so "0" matches
                // only when that is all the text it contains.
                var retCountXE = xDoc.Descendants("UserCounts").FirstOrDefault();
                //为零返回
                if (retCountXE != null && retCountXE.Value == "0") { return null; }

                // If there are several UserCount elements, the last one wins because each pass
                // overwrites the same object. With none, a UserCount with default field values is
                // returned.
                UserCount ret = new UserCount();
                //计算客户类数量
                foreach (XElement tradeXEle in xDoc.Descendants("UserCount"))
                {
                    ret.dealerLimit = tradeXEle.Element("totalUser").Value;
                    // existingUser and Status must be integers or int.Parse throws. dealerLimit
                    // keeps the totalUser text as it is.
                    ret.existingUser = int.Parse(tradeXEle.Element("existingUser").Value);
                    ret.Status = int.Parse(tradeXEle.Element("Status").Value);
                }
                return ret;
            }
            else
            {
                WriteLog("GetUserCount 返回结果不是XML。", strXML, LogType.Error);
            }
            return null;
        }

        public void UpdateEcshopsUserCount(IDataBase db, int totalUser)
        {
            // The update has no WHERE clause, so every Ecshops row gets the same UserCount.
            db.AddInParam("UserCount", totalUser);
             db.ExecSQL("update Ecshops set UserCount=@UserCount");
        }

        #endregion

        #region 员工营销方式
        public void ReBackEmployeeBusinessScope(IDataBase db, List<BusinessScopeRelation> userList, string XMLResult)
        {
            // Employee variant of the relation write-back. It skips Status "0", matches on Rec and
            // PtypeClassID, and inserts or deletes in EcShopEmployeeBusinessScope using the eRec
            // column.
            XDocument xDoc = XDocument.Parse(XMLResult, LoadOptions.PreserveWhitespace);
            foreach (XElement x in xDoc.Descendants("BusinessScopeRelation"))
            {
                var iRec = int.Parse(x.Element("Rec").Value);
                var iPtypeClassID = int.Parse(x.Element("PtypeClassID").Value);
                var Status = x.Element("Status").Value;
                if (Status != "0")//ERP这边提示失败的不再返回
                {
                    var info = userList.Find(_ => _.Rec == iRec && _.PtypeClassID == iPtypeClassID);

                    db.AddInParam("eRec", info.Rec);
                    db.AddInParam("PtypeClassID", info.PtypeClassID);
                    db.AddInParam("CreateTime", DateTime.Now);
                    if (info.Record == 1)//1--insert
                    {
                        db.ExecSQL(@"INSERT INTO [EcShopEmployeeBusinessScope] ([eRec], [PtypeClassID], [CreateTime])
                                     VALUES (@eRec,@PtypeClassID,@CreateTime);");
                    }
                    else if (info.Record == 3)  //3--delete
                    {
                        db.ExecSQL(" delete EcShopEmployeeBusinessScope where eRec=@eRec and PtypeClassID=@PtypeClassID");
                    }
                }
            }
        }

        /// <summary>
        /// 员工上传业务范围关系
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public string UpLoadEmployeeBusinessScope(List<BusinessScopeRelation> list)
        {
            // Same XML layout as the customer and product relation uploads, posted to the employee
            // action.
            XDocument xDoc = new XDocument(XML_DECLARATION
                     , new XElement("BusinessScopeRelations"
                         , from li in list
                           select
                           (object)new XElement("BusinessScopeRelation"
                         , new XElement("TypeID", li.TypeID)
                         , new XElement("Rec", li.Rec)
                         , new XElement("PtypeClassID", li.PtypeClassID)
                         , new XElement("Record", li.Record)
                         )
                     )
             );

            return TryAndLog("UpLoadEmployeeBusinessScope", new Dictionary<string, string>()
              {
                  {  "xml", xDoc.ToString(SaveOptions.DisableFormatting) }                  
              });
        }
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Sites accepted by GetSiteOrders and RebackImportedSiteOrders. GetSiteOrders sends the
        /// member name as webSiteName, and RebackImportedSiteOrders maps each member to a
        /// TableName.
        /// </summary>
        public enum WebSiteEnum
        {
            Taobao,
            PaiPai,
            YiHaoDian,
            JingDong,
            Alibaba
        }
        /// <summary>
        /// 删除员工（弃用）
        /// </summary>
        /// <param name="list">员工列表</param>
        /// <returns>商城返回的处理结果列表</returns>
        public List<EmployeeInfo> DeleteOper(List<EmployeeInfo> list)
        {
            // Posts the employees with their Status to DeleteEmployee and returns the User rows
            // the reply echoes, rebuilt from the reply only.
            XDocument xDoc = new XDocument(XML_DECLARATION
                    , new XElement("Users"
                        , from li in list
                          select
                          (object)new XElement("User"
                                    , new XElement("Etypeid", li.EtypeID)
                                    , new XElement("UserCode", li.EUserCode)
                                    , new XElement("UserName", li.EFullName)
                                    , new XElement("Status", li.Status))));


            string ret = TryAndLog("DeleteEmployee", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting)}
              });

            // Unguarded parse: non-XML text throws to the caller, while the ErrorCode 300 string
            // gives an empty list.
            XDocument xDocRet = XDocument.Parse(ret);

            var msgs = from goodsInfo in xDocRet.Descendants("User")
                       select new EmployeeInfo
                       {
                           Status = goodsInfo.Element("Status").Value,
                           EtypeID = goodsInfo.Element("Etypeid").Value,
                           EUserCode = goodsInfo.Element("UserCode").Value,
                           EFullName = goodsInfo.Element("UserName").Value
                       };

            return msgs.ToList();
        }


        /// <summary>
        /// 删除供应商（B2B弃用）
        /// </summary>
        /// <param name="list">供应商列表</param>
        /// <returns>商城返回的处理结果列表</returns>
        public List<UserInfo> DeleteSupplys(List<UserInfo> list)
        {
            // Same pattern as DeleteOper for the DeleteSupply action, with UserID sent and read
            // back as BtypeID.
            XDocument xDoc = new XDocument(XML_DECLARATION
                    , new XElement("Users"
                        , from li in list
                          select
                          (object)new XElement("User"
                                    , new XElement("BtypeID", li.UserID)
                                    , new XElement("UserCode", li.UserCode)
                                    , new XElement("UserName", li.UserName)
                                    , new XElement("Status", li.Status))));


            string ret = TryAndLog("DeleteSupply", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting)}
              });

            XDocument xDocRet = XDocument.Parse(ret);

            var msgs = from goodsInfo in xDocRet.Descendants("User")
                       select new UserInfo
                       {
                           Status = goodsInfo.Element("Status").Value,
                           UserID = goodsInfo.Element("BtypeID").Value,
                           UserCode = goodsInfo.Element("UserCode").Value,
                           UserName = goodsInfo.Element("UserName").Value
                       };

            return msgs.ToList();
        }

        /// <summary>
        /// 删除客户（已弃用）
        /// </summary>
        /// <param name="list">客户列表</param>
        /// <returns>商城返回的处理结果列表</returns>
        public List<UserInfo> DeleteCustoms(List<UserInfo> list)
        {
            // Same pattern for DeleteCustomer. The reply's User rows must each have Status,
            // BtypeID, UserCode and UserName.
            XDocument xDoc = new XDocument(XML_DECLARATION
                    , new XElement("Users"
                        , from li in list
                          select
                          (object)new XElement("User"
                                    , new XElement("BtypeID", li.UserID)
                                    , new XElement("UserCode", li.UserCode)
                                    , new XElement("UserName", li.UserName)
                                    , new XElement("Status", li.Status))));


            string ret = TryAndLog("DeleteCustomer", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting)}
              });

            XDocument xDocRet = XDocument.Parse(ret);

            var msgs = from goodsInfo in xDocRet.Descendants("User")
                       select new UserInfo
                       {
                           Status = goodsInfo.Element("Status").Value,
                           UserID = goodsInfo.Element("BtypeID").Value,
                           UserCode = goodsInfo.Element("UserCode").Value,
                           UserName = goodsInfo.Element("UserName").Value
                       };

            return msgs.ToList();
        }
        /// <summary>
        /// 删除会员（已弃用）
        /// </summary>
        /// <param name="list">会员列表</param>
        /// <returns>商城返回的处理结果列表</returns>
        public List<UserInfo> DeleteUsers(List<UserInfo> list)
        {
            // Same pattern for DeleteUser, returning UserInfo objects built from the reply.
            XDocument xDoc = new XDocument(XML_DECLARATION
                    , new XElement("Users"
                        , from li in list
                          select
                          (object)new XElement("User"
                                    , new XElement("BtypeID", li.UserID)
                                    , new XElement("UserCode", li.UserCode)
                                    , new XElement("UserName", li.UserName)
                                    , new XElement("Status", li.Status))));


            string ret = TryAndLog("DeleteUser", new Dictionary<string, string>()
              {
                  { "xml", xDoc.ToString(SaveOptions.DisableFormatting)}
              });

            XDocument xDocRet = XDocument.Parse(ret);

            var msgs = from goodsInfo in xDocRet.Descendants("User")
                       select new UserInfo
                       {
                           Status = goodsInfo.Element("Status").Value,
                           UserID = goodsInfo.Element("BtypeID").Value,
                           UserCode = goodsInfo.Element("UserCode").Value,
                           UserName = goodsInfo.Element("UserName").Value
                       };

            return msgs.ToList();
        }

        /// <summary>
        /// 根据名称、编码查询商品
        /// </summary>
        /// <param name="productName">商品名称</param>
        /// <param name="productNo">商品编码（货号）</param>
        /// <param name="pagesize">每页行数</param>
        /// <param name="current_page">当前页</param>
        /// <returns>返回[0]总行数；[1]总页数；[2]商品列表json字符串</returns>
        public string[] GetProductsByNameNo(string productName, string productNo, int pagesize, int current_page)
        {
            // Same Params layout as GetProducts, but the reply is flattened to JSON instead of
            // model objects.
            XElement orderXml = new XElement("Params");
            orderXml.Add(new XElement("pname", productName));
            orderXml.Add(new XElement("pno", productNo));
            orderXml.Add(new XElement("pagesize", pagesize.ToString()));
            orderXml.Add(new XElement("current_page", current_page.ToString()));

            string result = TryAndLog("GetProductsByNameNo", new Dictionary<string, string>()
              {
                  { "xml", orderXml.ToString()}
              });

            // The reply root must have RowCount and PageCount children. These names are
            // case-sensitive and differ from the rowCount and pageCount that GetProducts reads.
            XDocument xDoc = XDocument.Parse(result);

            string rowCount = xDoc.Root.Element("RowCount").Value;
            string pageCount = xDoc.Root.Element("PageCount").Value;
            // Each Product becomes an anonymous object. AllSpecs nests categories with their id
            // and name attributes and their SpecValue items, and GoodsList nests goods lines.
            // Pdtspec, Specdesc and Pdtdesc are read under those exact names and come out as
            // PdtSpec, SpecDesc and PdtDesc.
            var ar = (from x in xDoc.Descendants("Product")
                               select new
                               {
                                   TypeId = x.Element("TypeId").Value,
                                   ProductId = x.Element("ProductId").Value,
                                   PTypeId = x.Element("PTypeId").Value,
                                   ProductNo = x.Element("ProductNo").Value,
                                   ProductName = x.Element("ProductName").Value,
                                   Spec = x.Element("Spec").Value,
                                   PdtSpec = x.Element("Pdtspec").Value,
                                   SpecDesc = x.Element("Specdesc").Value,
                                   AllSpecs = from c in x.Element("AllSpecs").Descendants("Category")
                                              select new
                                              {
                                                  id = c.Attribute("id").Value,
                                                  name = c.Attribute("name").Value,
                                                  list = (from s in c.Descendants("SpecValue")
                                                          select new
                                                          {
                                                              id = s.Attribute("id").Value,
                                                              name = s.Attribute("name").Value
                                                          }).ToList()
                                              },
                                   GoodsList = (from g in x.Element("GoodsList").Descendants("Goods")
                                               select new
                                               {
                                                   TypeId = g.Element("TypeId").Value,
                                                   GoodsId = g.Element("GoodsId").Value,
                                                   PTypeId = g.Element("PTypeId").Value,
                                                   ProductNo = g.Element("ProductNo").Value,
                                                   ProductName = g.Element("ProductName").Value,
                                                   PdtDesc = g.Element("Pdtdesc").Value,
                                                   Props = g.Element("Props").Value
                                               }).ToList()// g
                               }//x
            ).ToList();
            // JavaScriptSerializer uses the anonymous property names as JSON keys, so renaming a
            // property here changes the JSON the caller receives.
            JavaScriptSerializer js = new JavaScriptSerializer();
            string retObj = js.Serialize(ar);

            // Fixed order: [0] row count text, [1] page count text, [2] the JSON array.
            return new string[] { rowCount, pageCount, retObj };
        }

        /// <summary>
        /// 获取商品类别信息
        /// </summary>
        /// <returns>商品类别列表</returns>
        public string GetProductTypes()
        {
            // Sends an empty xml root as the only argument. Each Type element in the reply becomes
            // a JSON object with id and name.
            string result = TryAndLog("GetProductTypes", new Dictionary<string, string>()
              {
                  { "xml", "<xml></xml>" }
              });

            XDocument xDoc = XDocument.Parse(result);

            var array = (from x in xDoc.Descendants("Type")
                         select new
                         {
                             id = x.Element("TypeId").Value,
                             name = x.Element("TypeName").Value
                         }).ToList();
            JavaScriptSerializer js = new JavaScriptSerializer();
            string retObj = js.Serialize(array);
            return retObj;
        }

        /// <summary>
        /// 根据商品类别获取规格及商品列表，不传入类别ID则获取所有商品
        /// </summary>
        /// <param name="pid">商品ID</param>
        /// <param name="tid">商品类别ID</param>
        /// <returns></returns>
        public string GetSpecsGoodsByProductType(int pid, int tid)
        {
            // pid and tid are written as element text from their int values.
            XElement orderXml = new XElement("Params");
            orderXml.Add(new XElement("pid", pid));
            orderXml.Add(new XElement("tid", tid));

            string result = TryAndLog("GetSpecsGoodsByProductType", new Dictionary<string, string>()
              {
                  { "xml", orderXml.ToString()}
              });

            XDocument xDoc = XDocument.Parse(result);

            // Categories, Spec values and Goods are collected with Descendants over the whole
            // reply, so their nesting depth does not matter. Specs becomes a list of objects of
            // the form {pId: text}.
            var obj = new
            {
                AllSpecs = from x in xDoc.Descendants("Category")
                       select new
                       {
                           id = x.Attribute("id").Value,
                           name = x.Attribute("name").Value,
                           list = (from s in x.Descendants("SpecValue")
                                   select new
                                   {
                                       id = s.Attribute("id").Value,
                                       name = s.Attribute("name").Value
                                   }).ToList()
                       },
                Specs = (from s in xDoc.Descendants("Spec")
                        select new
                        {
                            pId = s.Value
                        }).ToList(),
                GoodsList = (from g in xDoc.Descendants("Goods")
                            select new
                            {
                                TypeId = g.Element("TypeId").Value,
                                GoodsId = g.Element("GoodsId").Value,
                                PTypeId = g.Element("PTypeId").Value,
                                ProductNo = g.Element("ProductNo").Value,
                                ProductName = g.Element("ProductName").Value,
                                PdtDesc = g.Element("Pdtdesc").Value,
                                Props = g.Element("Props").Value
                            }).ToList()
            };
            JavaScriptSerializer js = new JavaScriptSerializer();
            string retObj = js.Serialize(obj);
            return retObj;
        }

        /// <summary>
        /// 上传商品到关联商品
        /// </summary>
        /// <param name="productDic">商品信息字典集合</param>
        /// <returns></returns>
        public string UploadGoodsToProduct(Dictionary<string, object> productDic)
        {
            // Turns a dictionary into a Product element. Each key except GoodsList becomes a child
            // holding the value's ToString text, so keys must be valid XML names and values
            // non-null.
            XElement xEle = new XElement("Product");
            foreach (KeyValuePair<string, object> items in productDic)
            {
                if (items.Key != "GoodsList")
                {
                    xEle.Add(new XElement(items.Key, items.Value.ToString()));
                }
                else
                {
                    XElement goodsXEle = new XElement(items.Key);

                    // GoodsList must be an object array whose items are string-keyed dictionaries.
                    // Each item becomes a Goods element with one child per key.
                    foreach (var obj in items.Value as object[])
                    {
                        Dictionary<string, object> jDic = obj as Dictionary<string, object>;
                        XElement xEle2 = new XElement("Goods");

                        foreach (KeyValuePair<string, object> item in jDic)
                        {
                            xEle2.Add(new XElement(item.Key, item.Value.ToString()));
                        }
                        goodsXEle.Add(xEle2);
                    }

                    xEle.Add(goodsXEle);
                }
            }

            string retStr = TryAndLog("UploadProductSpecs", new Dictionary<string, string>()
            {
                {"xml",xEle.ToString() }
            });


            // The reply must parse as XML. Its root is passed to
            // RaldalinSqlDo.UpdateProductRelational, whose string result is returned.
            XDocument xDoc = XDocument.Parse(retStr);

            XElement root = xDoc.Root;

            RaldalinSqlDo sqldo = new RaldalinSqlDo();

            return sqldo.UpdateProductRelational(root);
        }

        /// <summary>
        /// 获取商城已经有的商品
        /// </summary>
        /// <returns>商城产品列表</returns>
        public List<ProductSpecInfo> GetShopHaveSetPorductSpec(List<ProductSpecInfo> list)
        {
            // Sends PtypeID, ProductNo and ProductName for each spec. The result is built from
            // productSpec elements in the reply, and an empty reply gives an empty list, not null.
            XDocument xDoc = new XDocument(XML_DECLARATION
                      , new XElement("productSpecs"
                          , from li in list
                            select
                            (object)new XElement("productSpec"
                            , new XElement("PtypeID", li.PtypeID)
                            , new XElement("ProductNo", li.ProductNo)
                            , new XElement("ProductName", li.ProductName)
                            )
                      )
              );

            string retProductSpecs = TryAndLog("GetShopHaveSetPorductSpec", new Dictionary<string, string>()
            {
                  { "xml",xDoc.ToString(SaveOptions.DisableFormatting)  }

            });
            List<ProductSpecInfo> ret = new List<ProductSpecInfo>();
            if (!ValidationHelper.IsNullOrEmpty(retProductSpecs))
            {
                XDocument xDocResult = XDocument.Parse(retProductSpecs);
                foreach (XElement proSpe in xDocResult.Descendants("productSpec"))
                {
                    ProductSpecInfo retProduct = new ProductSpecInfo();
                    retProduct.PtypeID = proSpe.Element("PtypeID").Value;
                    retProduct.ProductNo = proSpe.Element("ProductNo").Value;
                    retProduct.ProductName = proSpe.Element("ProductName").Value;
                    // ShopProductNo, ShopProductName and ProductSpec come only from the reply.
                    // ProductSpec goes through CommonDo.FormatGoodsProps.
                    retProduct.ShopProductNo = proSpe.Element("ShopProductNo").Value;
                    retProduct.ShopProductName = proSpe.Element("ShopProductName").Value;
                    retProduct.ProductSpec = CommonDo.FormatGoodsProps(proSpe.Element("ProductSpec").Value);

                    ret.Add(retProduct);
                }
            }

            return ret;
        }

        /// <summary>
        /// 取消单间商品关系
        /// </summary>
        /// <param name="str">以英文逗号相隔的产品ID</param>
        public string CancelShopPorductSpec(string str)
        {
            // Splits on commas and removes single quotes, so "'12','15'" gives two productSpec
            // elements with PtypeID 12 and 15. An empty segment still yields an element with empty
            // text.
            XDocument xDoc = new XDocument(XML_DECLARATION
                      , new XElement("productSpecs"
                          , from li in str.Split(',')
                            select
                            (object)new XElement("productSpec"
                            , new XElement("PtypeID", li.Replace("'", "")))
                      )
              );

            string result = TryAndLog("CancelShopPorductSpec", new Dictionary<string, string>()
              {
                  { "xml",xDoc.ToString(SaveOptions.DisableFormatting)  }
              });

            return result;
        }

        /// <summary>
        /// 当产品信息禁用时，判断该商品是否有被引用，然后返回引用编码列表
        /// </summary>
        /// <param name="ptypeID">产品ID</param>
        /// <returns>json对象，格式：{"productNo":"编码1,编码2,编码3"}</returns>
        public string CancelProductIsOrder(string ptypeID)
        {
            // Same comma split and quote removal as CancelShopPorductSpec, posted to
            // CancelProductIsOrder.
            XDocument xDoc = new XDocument(XML_DECLARATION
                      , new XElement("productSpecs"
                          , from li in ptypeID.Split(',')
                            select
                            (object)new XElement("productSpec"
                            , new XElement("PtypeID", li.Replace("'", "")))
                      )
              );
            
            
            string retStr = TryAndLog("CancelProductIsOrder", new Dictionary<string, string>()
              {
                  { "xml",xDoc.ToString(SaveOptions.DisableFormatting)  }
              });

            string productNos = "";
            if (!ValidationHelper.IsNullOrEmpty(retStr))
            {
                XDocument xDocResult = XDocument.Parse(retStr);
                // Reads productNo elements and their Productno child, which is spelled with a
                // different capital. Non-empty values are joined, each followed by a comma, so "A"
                // and "B" give "A,B,".
                foreach (XElement xEle in xDocResult.Descendants("productNo"))
                {
                    if (xEle.Element("Productno").Value != "")
                    {
                        productNos += xEle.Element("Productno").Value + ",";
                    }
                }
            }
            // The joined list and "," are passed to StringHelper.LostStr, and its result is
            // wrapped by string concatenation into the {"productNo":"..."} shape.
            string result = "{\"productNo\":\"" + StringHelper.LostStr(productNos.ToString(),",") + "\"}";
            return result;
        }
    }//end class
}//end namespace
