/*
 * Declares an empty WFTLogic class in the wxWebAPI.business namespace.
 */
namespace wxWebAPI.business
{
    public class WFTLogic
    {
    }
}
