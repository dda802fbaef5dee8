using System.Web;

namespace wxWebAPI.Models
{
    /// <summary>
    /// 授权账户对应的充电桩与公司的映射实体
    /// </summary>
    public class Authorization_map
    {
        public int id { get; set; }
        /// <summary>
        /// 授权账户id
        /// </summary>
        public string operatorid { get; set; }
        /// <summary>
        /// 关系类型处理中心和公司关系是1，处理中心和桩的关系是2
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 桩对应的ID
        /// </summary>
        public string businessid { get; set; }
    }
}
