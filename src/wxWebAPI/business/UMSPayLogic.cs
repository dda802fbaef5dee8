// Plain stand-in for the ChinaUMS (银联商务) payment logic: its refund goes to a billing service
// that is not in this version, so the refund request is only logged and no money moves.
using WxPayAPI.Models;
using static TeldaTo.Xian.LogManager.LogEvent;

namespace wxWebAPI.business
{
    public class UMSPayLogic
    {
        public void refund(Warrant warrant)
        {
            WebAPILoger.Info(string.Format("UMSPayLogic.refund: 银联商务接口不可用, merOrderId={0}, refundAmount={1}", warrant.merOrderId, warrant.refundAmount));
        }
    }
}
