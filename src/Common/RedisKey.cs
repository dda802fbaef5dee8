/*
 * Gathers shared name strings in one place, so code that needs the same name refers to one member
 * instead of repeating a literal. Every value equals its field name except VinAndOpeid, and no two
 * values are the same.
 */
namespace Common
{
    public class RedisKey
    {
        /// <summary>
        /// ActiveAlarm is the only static field here. Unlike the const members below, its value is
        /// read at run time and is not copied into calling code.
        /// </summary>
        public static string ActiveAlarm = "ActiveAlarm";

        /// <summary>
        /// Const values are embedded into calling code when that code is compiled. If a value here
        /// changes, other assemblies keep the old string until they are rebuilt.
        /// </summary>
        public const string RealDataList = "RealDataList";
        public const string StartChargeByCard = "StartChargeByCard";
        /// <summary>
        /// orderPaymentType and PaymentType (further down) are separate strings that differ by more
        /// than case, so they name different things.
        /// </summary>
        public const string orderPaymentType = "orderPaymentType";
        public const string FrozenMoney = "FrozenMoney";
        public const string GunInfo = "GunInfo";
        public const string DeviceByDeviceCode = "DeviceByDeviceCode";
        public const string DeviceByDeviceID = "DeviceByDeviceID";
        public const string DeviceGroupList = "DeviceGroupList";
        public const string UserAndPhone = "UserAndPhone";
        public const string Fault = "Fault";
        public const string FaultImages = "FaultImages";
        public const string SessionKey = "SessionKey";
        public const string Token = "Token";
        public const string TokenReverse = "TokenReverse";
        public const string OpenID = "OpenID";
        public const string DeviceInfo = "DeviceInfo";
        public const string WXPrepayID = "WXPrepayID";
        public const string HisOrder = "HisOrder";
        public const string VIP = "VIP";
        public const string GunStatus = "GunStatus";
        public const string PIN = "PIN";
        public const string Station = "Station";
        public const string GEO = "GEO";
        public const string APPUser = "APPUser";
        public const string SubMCH = "SubMCH";
        public const string PaymentType = "PaymentType";
        public const string StationProtocol = "StationProtocol";
        public const string MapDeviceStation = "MapDeviceStation";
        public const string VinDeviceList = "VinDeviceList";
        public const string VinChargeTime = "VinChargeTime";
        public const string JKStationMap = "JKStationMap";
        /// <summary>
        /// The value keeps its underscore and mixed case exactly as written. Ordinary string
        /// comparison is case-sensitive, so writing access_token elsewhere would not match it.
        /// </summary>
        public const string Access_token = "Access_token";
        public const string ChargeProcessData = "ChargeProcessData";
        public const string userAndcar = "userAndcar";


        /// <summary>
        /// From here down the same pattern continues. Each value is a single plain word with no
        /// separator, so uniqueness rests on every value differing from all the others, which the
        /// current list satisfies.
        /// </summary>
        public const string APP = "APP";
        public const string AppInfo = "AppInfo";
        public const string ChargingDevice = "ChargingDevice";
        public const string ActiveOrder = "ActiveOrder";
        public const string SystemChargingDevice = "SystemChargingDevice";
        public const string Login = "Login";
        public const string IDNickName = "IDNickName";
        public const string StationRating = "StationRating";
        public const string WXRefund = "WXRefund";
        public const string UnionRefund = "UnionRefund";
        public const string UMSRefund = "UMSRefund";
        public const string WXRefundError = "WXRefundError";
        public const string SpecialUnionRefund = "SpecialUnionRefund";
        public const string NewChargeStrategy = "NewChargeStrategy";
        public const string NewServiceFee = "NewServiceFee";
        public const string NewElectricFee = "NewElectricFee";
        public const string Authorization_map = "Authorization_map";
        public const string WxOrder = "WxOrder";
        public const string UnionPayData = "UnionPayData";
        public const string PublicKey = "PublicKey";
        public const string test = "test";
        public const string UnionPayPhone = "UnionPayPhone";
        public const string Contract = "Contract";
        public const string UnionMCH = "UnionMCH";
        public const string VINInfo = "VINInfo";
        public const string GunStateByStation = "GunStateByStation";
        public const string DeviceToModel = "DeviceToModel";
        public const string StationOfApp = "StationOfApp";
        /// <summary>
        /// The stored value is VinAndOpenid, not the field name. Anyone searching for or inspecting
        /// the text itself must look for that spelling.
        /// </summary>
        public const string VinAndOpeid = "VinAndOpenid";
        public const string ReverseOperator = "ReverseOperator";
        public const string ReverseGunMap = "ReverseGunMap";
        public const string ReverseQueryToken = "ReverseQueryToken";
        public const string WFTRefund = "WFTRefund";
        public const string UMSAliReturn = "UMSAliReturn";
        
    }
}
