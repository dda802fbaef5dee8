/*
 * Gives outside callers device status, live charging data, and start and stop commands, each as a
 * thin wrapper over other ChargeLogic methods. Starting checks that the device is connected before
 * charging. Stopping looks the device up first and reports a missing or offline device as its own
 * result.
 */
using System;
using Common;
using WxPayAPI.Models;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// 开放接口：设备状态
        /// </summary>
        /// <param name="deviceID">设备编码</param>
        /// <returns>枪状态名称（EnumGunStatus）</returns>
        public string GetDeviceStatus(string deviceID)
        {
            // Calls the two-argument overload with null first and turns the returned gun status
            // into its enum member name. Enum.GetName gives null when the value has no named
            // member.
            return Enum.GetName(typeof(EnumGunStatus), GetDeviceStatus(null, deviceID));
        }

        /// <summary>
        /// 开放接口：设备的实时充电数据
        /// </summary>
        /// <param name="deviceCode">设备编码</param>
        /// <returns>无此设备的订单信息时为null</returns>
        public ChargeData GetRealDataByDeviceCode(string deviceCode)
        {
            WXDeviceInfo info = GetDeviceInfo(deviceCode);
            return info == null ? null : ConvertWXDeviceInfoToChargeData(info);
        }

        /// <summary>
        /// 开放接口：启动充电，订单的用户为 companyID_appID_outTradeID
        /// </summary>
        public EnumAPIStart APIStartCharge(string companyID, string appID, string deviceID, string outTradeID)
        {
            if (!CheckDeviceStatus(deviceID))
            {
                return EnumAPIStart.设备未连接;
            }
            // Joins the three caller values with underscores, e.g. companyID C1, appID A2 and
            // outTradeID T3 give C1_A2_T3. The same string is passed as both the first and third
            // argument of StartCharge.
            string userID = companyID + "_" + appID + "_" + outTradeID;
            return StartCharge(userID, 9999999, userID, deviceID, EnumPaymentType.接口) ? EnumAPIStart.成功 : EnumAPIStart.其他原因失败;
        }

        /// <summary>
        /// 开放接口：停止充电
        /// </summary>
        public EnumAPIStop APIStopCharge(string deviceID)
        {
            WXDeviceInfo info = GetDeviceInfo(deviceID);
            if (info == null)
            {
                return EnumAPIStop.设备不存在;
            }
            if (info.GunState == EnumGunStatus.离线)
            {
                return EnumAPIStop.设备已离线;
            }
            return StopCharge(info) ? EnumAPIStop.成功 : EnumAPIStop.其他原因失败;
        }
    }
}
