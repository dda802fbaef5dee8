/*
 * Holds a reply made of an integer Ret and message, data and signature strings.
 */
namespace wxWebAPI.Models
{
    public class ReturnData
    {
        public int Ret { get; set; }
        public string Msg { get; set; }
        public string Data { get; set; }
        public string Sig { get; set; }
        /// <summary>
        /// Defaults Ret to -1 and the three strings to empty. A reply that is never filled in
        /// therefore reads as -1 with no nulls.
        /// </summary>
        public ReturnData()
        {
            Ret = -1;
            Msg = "";
            Data = "";
            Sig = "";
        }
    }
}
