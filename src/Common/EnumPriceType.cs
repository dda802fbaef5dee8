/*
 * Enumerates two price categories, electricity fee and service fee, numbered one and two.
 */
using System.Web;
namespace Common
{
    public enum EnumPriceType
    {
        电费=1,服务费=2
    }
}
