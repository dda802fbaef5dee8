/*
 * Declares the integer-backed enumerations shared by the web, websocket and WebAPI code: setting
 * types, signal IDs, device, gun, order and payment states, and API result codes. The types hold
 * no logic. Callers cast them to and from int, as UserLogic does when it passes
 * (int)EnumUserRedisNum.WeiXin to the RedisHelper constructor. A stored or transmitted number
 * keeps its meaning only while its member keeps the same value, so reordering members with
 * implicit values changes what those numbers mean.
 */
using System;

namespace Common
{
    #region web和websocket通讯相关枚举值
    /// <summary>
    /// Codes are grouped by hundreds: 10xx for CAN and network communication, 11xx for logging,
    /// card, off-peak charging and peripheral settings, 12xx and 13xx for single- and three-phase
    /// AC modules, 14xx for DC modules and 1501 for the CCU.
    /// </summary>
    public enum EnumSetting        //参数设置的类型
    {
        设备类型个数 = 1001,
        CAN0通信参数 = 1011,
        CAN1通信参数 = 1012,
        网络通信参数通用设置 = 1020,
        NET0本地网络参数 = 1021,
        NET0服务器设置1 = 1022,
        NET0服务器设置2 = 1023,
        NET0服务器设置3 = 1024,
        NET0服务器设置4 = 1025,
        NET1本地网络参数 = 1026,
        NET1本地服务器有无设置 = 1027,
        NET1服务器设置 = 1028,
        日志参数设置 = 1100,
        刷卡参数设置 = 1111,
        错峰充电峰谷平尖设置 = 1121,
        错峰充电SOC策略设置 = 1122,
        错峰充电电流限值设置 = 1123,
        电表参数设置 = 1131,
        zigbee参数设置 = 1132,
        灯条参数设置 = 1133,
        交流单相模块参数设置1 = 1201,
        交流单相模块参数设置2 = 1202,
        交流三相模块参数设置1 = 1301,
        交流三相模块参数设置2 = 1302,
        直流模块通用静态参数设置 = 1401,
        直流模块通用动态参数设置1 = 1402,
        直流模块通用动态参数设置2 = 1403,
        直流模块通用动态参数设置3 = 1404,
        直流模块主动防护参数设置 = 1405,
        直流模块柔性充电参数设置1 = 1406,
        直流模块柔性充电参数设置2 = 1407,
        直流模块柔性充电参数设置3 = 1408,
        CCU参数设置 = 1501

    }
    public enum EnumControlType
    {
        Value = 1,
        String = 2
    }
    /// <summary>
    /// IDs are grouped by device: 17xx central control, 23xx electric meter, 3xxx CCU, 4xxx PDU,
    /// 5xxx gun and 6xxx module. Inside the CCU, PDU, gun and module blocks, x0xx codes are states
    /// and x3xx codes are measured values.
    /// </summary>
    public enum EnumSignalID      //signalID
    {
        /// <summary>
        /// Every 通讯状态 member in every device block is 0, so these names are aliases of one value.
        /// Converting 0 back to the enum or calling ToString cannot tell which device block it came
        /// from, so code that needs the device must learn it from elsewhere.
        /// </summary>
        集控_通讯状态 = 0,
        集控_烟感报警器 = 1700,
        集控_门磁报警器 = 1701,
        集控_子站温度 = 1702,
        集控_站湿度 = 1703,
        集控_子站温度2 = 1704,
        集控_站湿度2 = 1705,
        电表_通讯状态 = 0,
        电表_A相电压 = 2301,
        电表_B相电压 = 2302,
        电表_C相电压 = 2303,
        电表_A相电流 = 2304,
        电表_B相电流 = 2305,
        电表_C相电流 = 2306,
        电表_总有功功率 = 2307,
        电表_总无功功率 = 2308,
        电表_总功率因数 = 2309,
        电表_零线电流 = 2310,
        电表_电压不平衡率 = 2311,
        电表_电流不平衡率 = 2312,
        电表_谐波畸变率 = 2313,
        电表_A相有功功率 = 2314,
        电表_B相有功功率 = 2315,
        电表_C相有功功率 = 2316,
        电表_A相无功功率 = 2317,
        电表_B相无功功率 = 2318,
        电表_C相无功功率 = 2319,
        电表_A相功率因数 = 2320,
        电表_B相功率因数 = 2321,
        电表_C相功率因数 = 2322,
        电表_总正向有功电能 = 2323, //未定义，以环网充电桩Excel为准
        电表_总反向有功电能 = 2324,
        电表_感性无功电能 = 2325,
        电表_容性无功电能 = 2326,

        CCU_通讯状态 = 0,
        CCU_直流柜系统运行状态 = 3001,
        CCU_输入接触器状态 = 3002,
        CCU_联动接触器状态 = 3003,
        CCU_系统机型 = 3004,
        CCU_总运行时间 = 3301,
        CCU_环境温度 = 3302,
        CCU_直流柜额定输出功率 = 3303,
        CCU_直流柜当前输出功率 = 3304,

        PDU_通讯状态 = 0,
        PDU_运行状态 = 4001,
        PDU_输出电压 = 4301,
        PDU_输出电流 = 4302,
        PDU_环境温度 = 4303,
        PDU_散热器温度 = 4304,
        PDU_总运行时间 = 4305,
        PDU_切换次数 = 4306,
        PDU_电能表读数 = 4307,
        PDU_绝缘电阻负对地阻值 = 4308,
        PDU_绝缘电阻正对地阻值 = 4309,
        PDU_设置模块输出电压 = 4310,
        PDU_设置模块限流点 = 4311,

        //直流枪
        枪_通讯状态 = 0,
        /// <summary>
        /// Gun codes split further: 5001-5017 are state and fault codes, 5300-5318 are AC and DC
        /// electrical values and energy, and 5700-5716 are BMS demand and battery limits. 5801-5803
        /// and 5901-5902 cover battery type, error messages, maker and VIN.
        /// </summary>
        枪_充电接口标示 = 5001,
        枪_连接确认开关状态 = 5002,
        枪_输出继电器状态 = 5003,
        枪_停车位车档器状态 = 5004,
        枪_停车位车辆状态 = 5005,
        枪_充电机工作状态 = 5006,
        枪_故障代码 = 5007,
        枪_BMS故障信息 = 5008,
        枪_中止充电原因 = 5009,
        枪_控制模式 = 5010,
        枪_群充策略 = 5011,
        枪_辅助电源类型 = 5012,
        枪_充放电状态 = 5013,
        枪_设备状态 = 5014,
        枪_并网模式 = 5015,
        枪_故障状态1 = 5016,
        枪_故障状态2 = 5017,
        枪_A相电压 = 5300,
        枪_B相电压 = 5301,
        枪_C相电压 = 5302,
        枪_A相电流 = 5303,
        枪_B相电流 = 5304,
        枪_C相电流 = 5305,
        枪_总有功功率 = 5306,
        枪_总无功功率 = 5307,
        枪_总功率因数 = 5308,
        枪_零线电流 = 5309,
        枪_电压不平衡率 = 5310,
        枪_电流不平衡率 = 5311,
        枪_直流侧电压 = 5312,
        枪_直流侧电流 = 5313,
        枪_直流侧功率 = 5314,
        枪_正向有功电能 = 5315,
        枪_正向无功电能 = 5316,
        枪_反向有功电能 = 5317,
        枪_反向无功电能 = 5318,
        枪_BMS需求电压 = 5700,
        枪_BMS需求电流 = 5701,
        枪_当前SOC = 5702,
        枪_最高电池温度 = 5703,
        枪_最高电池电压 = 5704,
        枪_最低电池温度 = 5705,
        枪_最低电池电压 = 5706,
        枪_单体电池最高电压所在编号 = 5707,
        枪_单体电池最高温度所在编号 = 5708,
        枪_单体电池最低温度所在编号 = 5709,
        枪_电池额定容量 = 5710,
        枪_电池额定电压 = 5711,
        枪_动力电池标称总能量 = 5712,
        枪_单体最高允许充电电压 = 5713,
        枪_最高允许充电电流 = 5714,
        枪_最高允许充电总电压 = 5715,
        枪_最高允许温度 = 5716,
        枪_电池类型 = 5801,
        枪_BMS错误报文 = 5802,
        枪_充电机错误报文 = 5803,
        枪_电池生产厂商 = 5901,
        枪_汽车VIN码 = 5902,

        模块_通讯状态 = 0,
        模块_运行状态 = 6001,
        模块_所属分组 = 6002,
        模块_输入A相电压 = 6301,
        模块_输入B相电压 = 6302,
        模块_输入C相电压 = 6303,
        模块_输入电流三相平均电流 = 6304,
        模块_输出电压 = 6305,
        模块_输出电流 = 6306,
        模块_环境温度 = 6307,
        模块_M1板温度 = 6308,
        模块_总运行时间 = 6309,
        模块_切换次数 = 6310
    };
    /// <summary>
    /// Values run from -2 to 11, with 9 unnamed. 连接 and 初始化 are both 2, so a comparison against
    /// either name matches the same status, and ToString of 2 yields only one of the two names.
    /// </summary>
    public enum EnumGunStatus
    {
        启动中 = -2,
        不存在 = -1,
        放电 = 0,
        充电中 = 1,
        连接 = 2,
        故障 = 3,
        未插枪 = 4,
        离线 = 5,
        暂停 = 6,
        充满 = 7,
        订单结束 = 8,
        初始化 = 2, // GetGunStatusValue's idle gun; the start (PayLogic.ChargeAndSaveOrderInfo) takes only 2
        停止中 = 10,
        正在启动 = 11
    };
    /// <summary>
    /// Here Succeed is 0 and Failure is -1, while EnumAPIResult uses Succeed = 1 and Failure = 0.
    /// An int 0 therefore means success in this type but failure in EnumAPIResult.
    /// </summary>
    public enum EnumResult
    {
        Succeed = 0,
        Failure = -1
    }
    /// <summary>
    /// 离线 is 2 here but 3 in EnumCCUState and EnumModuleState, so these state types cannot be
    /// converted into each other through their numbers.
    /// </summary>
    public enum EnumPDUState     //PDU输出状态，用于界面展示
    {
        待机 = 0,
        休眠 = 1,
        离线 = 2,
        枪已连接 = 3,
        启动中 = 4,
        充电中 = 5,
        充电结束 = 6
    };
    public enum EnumCCUState  //CCU状态字
    {
        待机 = 0,
        休眠 = 1,
        运行 = 2,
        离线 = 3,
        升级中 = 4
    }
    public enum EnumModuleState
    {
        待机 = 0,
        休眠 = 1,
        运行 = 2,
        离线 = 3
    }
    public enum EnumStartFailReason
    {
        无 = 0,
        此设备不存在 = 1,
        此设备离线 = 2,
        其他 = 3
    }

    public enum EnumEquipAuthReason
    {
        无 = 0,
        此设备尚未插枪 = 1,
        设备检测失败 = 2,
        其他 = 3
    }

    public enum EnumSuccStat
    {
        成功 = 0,
        失败 = 1
    }
    #endregion

    #region WebAPI和app通讯相关枚举值
    public enum EnumGetConnectStringType
    {
        Default = 0,
        Config = 1, //mysql
        DataBase = 2//Sql server
    }

    /// <summary>
    /// 控制指令ID（发给充电控制接口的ControlID）
    /// </summary>
    public enum EnumControlID
    {
        启动 = 5001,
    }

    /// <summary>
    /// Sub-device types take the values 501-504, distinct from the small EnumDeviceType codes.
    /// </summary>
    public enum EnumSubDeviceType
    {
        直流充电枪 = 501,
        交流充电枪 = 502,
        充电弓 = 503,
        无线充电枪 = 504,
    }

    /// <summary>
    /// Only 集控, SH充电机 and SH充电枪 have explicit values. The rest count up from 1, so 电表 is 2, 充电枪 5,
    /// 模块 6 and 直流充放电柜 16, and inserting a member in the middle renumbers every later implicit one.
    /// </summary>
    public enum EnumDeviceType
    {
        //（设备类型）
        集控 = 1,
        电表,
        CCU,
        PDU,
        充电枪,
        模块,
        逆变器,
        储能柜,
        储能电池,
        DC模块,
        光伏控制柜,
        交流进配电柜,
        总控柜,
        四象限变换柜,
        ACDC模块,
        直流充放电柜,
        SH充电机 = 50,
        SH充电枪 = 51,
    }

    /// <summary>
    /// Implicit members follow 1, so 总控箱4块12慢 is 2 and 四进一出标准群充系统柜 is 3. The single-pile types
    /// start again at 11.
    /// </summary>
    public enum EnumSystemType
    {
        未知 = 0,
        十进一出标准群充系统柜 = 1,
        总控箱4块12慢,
        四进一出标准群充系统柜,
        接触器版单桩120KW = 11,
        接触器版单桩60KW = 12,
        接触器版单桩30KW = 13,
        PDU版单桩150KW = 14,
        PDU版单桩60KW = 15,
        PDU版单桩上海交投 = 16
    }

    /// <summary>
    /// This enum and EnumDeviceChangeTypes both step by 10, but the same name can carry different
    /// values: 报废 is 30 here and 40 there, and 删除 is 70 here and 60 there.
    /// </summary>
    public enum EnumDeviceStatus
    {
        正常 = 10,
        故障 = 20,
        报废 = 30,
        待新增 = 40,
        新增被拒 = 50,
        返厂 = 60,
        删除 = 70
    }

    /// <summary>
    /// （虚拟设备）
    /// </summary>
    public enum EnumDeviceGroupType
    {
        集控分组 = 60001,
    }

    /// <summary>
    /// 未知 is -1, while the implicit members count from 0: 充电中 is 1, 充电结束 2 and 退费完成 3.
    /// </summary>
    public enum EnumWXOrderState
    {
        未开始 = 0,
        充电中,
        充电结束,
        退费完成,
        未知 = -1,
    }
    /// <summary>
    /// Implicit values run from 0 to 8, 待机 through 放电. This numbering differs from EnumGunStatus,
    /// where 放电 is 0 and 充电中 is 1.
    /// </summary>
    public enum EnumChargeStatus
    {
        待机 = 0,
        充电,
        故障,
        启动中,
        暂停,
        限制,
        离线,
        切换中,
        放电
    }
    /// <summary>
    /// Implicit members count up from the last explicit one: 银商支付宝 is 1 through 接口 at 6, then 银商云闪付
    /// 21 through 银商微信 24. 微信刷卡 40 and 系统 99 are set directly.
    /// </summary>
    public enum EnumPaymentType
    {
        小程序微信 = 0,
        银商支付宝,
        威富通小程序,
        app,
        刷卡,
        平台,
        接口,
        银商小程序 = 20,
        银商云闪付,
        威富通云闪付,
        威富通微信,
        银商微信,
        VIN = 30,//支付方式通过VIN码下单，后台扣费
        微信刷卡 = 40,
        系统 = 99,
    }
    public enum EnumPayChannel
    {
        威富通 = 0,
        微信,
        银联商务,
    }
    public enum EnumRefundType
    {
        普通退款 = 0,
        人工操作
    }
    public enum EnumChargeStandardType
    {
        国标2011 = 1,
        国标2015,
        两者都有
    }
    public enum EnumChargeType
    {
        立即充电 = 1,
        轮充,
        限制金额,
        限制电量,
        限制时间,
        经济充电
    }
    public enum EnumCardLog
    {
        充值 = 0,
        消费,
    }
    public enum EnumCardType
    {
        挂失 = 0,//允许挂失状态
        激活,//允许充值
        未激活,//首次刷卡
    }
    public enum EnumAuxiliaryPowerType
    {
        辅源12V = 1,
        辅源24V,
        两者都有
    }
    public enum EnumIndexType
    {
        设备ID = 1,
        设备Code
    }

    public enum EnumAPIResult
    {
        Succeed = 1,
        Failure = 0
    }
    public enum EnumAPIStart
    {
        成功 = 1,
        设备未连接,
        其他原因失败
    }
    public enum EnumAPIStop
    {
        成功 = 1,
        设备不存在,
        设备已离线,
        其他原因失败,
    }

    /// <summary>
    /// 插枪且车辆确认 is pinned at 4, so 3 is unnamed and 半连接 becomes 5.
    /// </summary>
    public enum EnumConnectStatus
    {
        断开 = 0,
        连接,
        插枪且车辆未确认,
        插枪且车辆确认 = 4,
        半连接,
    }
    public enum EnumApplyStatus
    {
        待审核 = 10,
        通过 = 20,
        拒绝 = 30,
        超时 = 40,
        未提交 = 50
    }
    public enum EnumDeviceChangeTypes
    {
        新增 = 10,
        迁移 = 20,
        更换 = 30,
        报废 = 40,
        返厂 = 50,
        删除 = 60
    }
    /// <summary>
    /// The codes 1 to 6 match the start of EnumDeviceType (枪头 here and 充电枪 there are both 5). The
    /// value 0 adds a virtual device layer that EnumDeviceType lacks.
    /// </summary>
    public enum EnumDeviceTypes
    {
        虚拟设备层 = 0,
        集控 = 1,
        电表 = 2,
        CCU = 3,
        PDU = 4,
        枪头 = 5,
        模块 = 6
    }
    public enum InvoiceType
    {
        电子 = 0,
        纸质
    }
    public enum InvoiceState
    {
        待处理 = 1,
        已处理
    }

    public enum EnumInvoiceType
    {
        个人 = 0,
        企业
    }
    public enum EnumUserRegister
    {
        审批通过 = 0,
        未审批
    }

    public enum EnumAPPType
    {
        APP = 1,
        MP = 2
    }

    public enum EnumAPPUpdate
    {
        无需更新 = 0,
        建议更新 = 1,
        强制更新 = 2
    }

    public enum EnumAppName
    {
        领充 = 1,
        小马 = 2
    }

    public enum EnumStationOrderBy
    {
        距离最近 = 1,
        评分最高,
        空闲优先
    }

    public enum EnumStationState
    {
        未知 = 0,
        正常,
        告警,
        工程
    }

    public enum EnumTimeStampType
    {
        DeviceTimeStamp = 1,
        TemplateTimeStamp = 2,
        AreaTimeStamp = 3,
        GroupTimmeStamp = 4,
        HisRuleStamp = 5,
        RuleTimeStamp = 6,
        AlarmConditionTimeStamp = 7,
        SHDataTimeStamp = 8,
        CardTimeStamp = 9,
        AuthorizationMapTimeStamp = 10
    }

    /// <summary>
    /// Values skip 9 and 11. UserLogic uses only WeiXin (15) for its token and phone lookups.
    /// </summary>
    public enum EnumUserRedisNum
    {
        Protocol = 1,
        Alarm = 2,
        RealData = 3,
        Control = 4,
        Struct = 5,
        HisData = 6,
        Sql = 7,
        Error = 8,
        EndOrder = 10,
        Reserve = 12,
        BMS = 13,
        WebAPI = 14,
        WeiXin = 15
    }
    #endregion
}
