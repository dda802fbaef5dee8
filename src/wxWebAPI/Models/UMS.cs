using Common;
using System.Collections.Generic;

namespace wxWebAPI.Models
{
   /// <summary>
   /// 银联请求参数
   /// </summary>
    public class UMSParam
    {
        /// <summary>
        /// 请求串
        /// </summary>
        public string msgId { get; set; }

        /// <summary>
        /// 商户开发者OPENID
        /// </summary>
        public string msgSrc { get; set; }

        /// <summary>
        /// 银联输入十三种
        /// </summary>
        public string msgType { get; set; }

        /// <summary>
        /// 当前时间
        /// </summary>
        public string requestTimestamp { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string merOrderId { get; set; }

        /// <summary>
        /// 商户自定义域
        /// </summary>
        public string srcReserve { get; set; }

        /// <summary>
        /// 银联分配的商户号，收单行代码
        /// </summary>
        public string mid { get; set; }

        /// <summary>
        /// 终端号
        /// </summary>
        public string tid { get; set; }

        /// <summary>
        /// O网络平台机构号
        /// </summary>
        public string instMid { get; set; }

        /// <summary>
        /// O订单分账标记
        /// </summary>
        public bool divisionFlag { get; set; }

        /// <summary>
        /// O订单分账金额
        /// </summary>
        public decimal platformAmount { get; set; }

        /// <summary>
        /// o订单商品上送
        /// </summary>
        public List<GOOD> goods { get; set; }

        /// <summary>
        /// o交易订单在钱包侧的拆单机构号  上送说明：交易订单的拆单机构号总金额应等于该笔交易的 totalAmount值
        /// </summary>
        public List<subOrders> subOrders { get; set; }

        /// <summary>
        /// O订单下商品附加信息
        /// </summary>
        public string attachedData { get; set; }

        /// <summary>
        /// O订单描述
        /// </summary>
        public string orderDesc { get; set; }

        /// <summary>
        /// 详情
        /// </summary>
        public decimal originalAmount { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
        public decimal totalAmount { get; set; }

        /// <summary>
        /// 异步通知地址
        /// </summary>
        public string notifyUrl { get; set; }

        /// <summary>
        /// 同步回调页面路径
        /// </summary>
        public string returnUrl { get; set; }

        /// <summary>
        /// 商户系统身份识别号
        /// </summary>
        public string systemId { get; set; }

        /// <summary>
        /// 签署方式
        /// </summary>
        public string signType { get; set; }

        /// <summary>
        /// 商户先得到内部标识
        /// </summary>
        public string subOpenId { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 证件类型
        /// </summary>
        public string certType { get; set; }

        /// <summary>
        /// 证件号码 姓名必填
        /// </summary>
        public string certNo { get; set; }

        /// <summary>
        /// 额外付款人限制
        /// </summary>
        public string fixBuyer { get; set; }

        /// <summary>
        /// 禁止使用贷记卡 Y=允许  其它= 不允许
        /// </summary>
        public string limitCreditCard { get; set; }

        /// <summary>
        /// 是否安全交易接口
        /// </summary>
        public string secureTransaction { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }

        #region 定制

        /// <summary>
        /// 枪编号
        /// </summary>
        public string stationCode { get; set; }

        /// <summary>
        /// deviceCode, stationCode and companyID are local additions to the bank request; ToString
        /// logs only deviceCode, totalAmount and companyID, so none of the customer or certificate
        /// fields reach the output.
        /// </summary>
        public string deviceCode { get; set; }

        /// <summary>
        /// 公司ID
        /// </summary>
        public string companyID { get; set; }

        /// <summary>
        /// Example: deviceCode "A1", totalAmount 12.5 and companyID "C" give
        /// "deviceCode=A1,totalAmount=12.5,companyID=C".
        /// </summary>
        public override string ToString()
        {
            return string.Format("deviceCode={0},totalAmount={1},companyID={2}", this.deviceCode, this.totalAmount, this.companyID);
        }

        #endregion
    }

    /// <summary>
    /// 银联商品列表
    /// </summary>
    public class GOOD
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string goodsId { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public string quantity { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public string goodsCategory { get; set; }

        /// <summary>
        /// 商品描述
        /// </summary>
        public string body { get; set; }

        /// <summary>
        /// 商品网站地址
        /// </summary>
        public string subMerchantId { get; set; }

        /// <summary>
        /// 子订单金额
        /// </summary>
        public decimal subOrderAmount { get; set; }
    }

    /// <summary>
    /// 银联商户
    /// </summary>
    public class subOrders
    {
        /// <summary>
        /// 拆单机构号
        /// </summary>
        public string mid { get; set; }

        /// <summary>
        /// 拆单机构号总金额应等于该笔交易的 totalAmount值
        /// </summary>
        public decimal totalAmount { get; set; }

        /// <summary>
        /// The string format places the escaped quotes unevenly, so the result is not valid JSON;
        /// for mid "M" and 10 it yields mid"=M:"total"=10.
        /// </summary>
        public override string ToString()
        {
            return string.Format("mid\"={0}:\"total\"={1}", this.mid, this.totalAmount);
        }
    }
}
