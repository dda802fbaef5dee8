namespace WxPayAPI
{
    /// <summary>
    /// ResultNotify for the service-provider (服务商) notifies: the notify is checked with the
    /// key passed by the caller and returned as WXPayData.
    /// </summary>
    public class WXResultNotify : ResultNotify
    {
        public new WXPayData GetNotifyData(string key)
        {
            return ReadNotifyData<WXPayData>(key);
        }
    }
}
