/*
 * Keeps an operator's id with its secret strings (operator secret, data secret and its IV,
 * signature secret) and a notify URL.
 */
namespace wxWebAPI.Models
{
    public class OperatorData
    {
        public string OperatorID { get; set; }
        public string OperatorSecret { get; set; }
        public string DataSecret { get; set; }
        public string DataSecretIV { get; set; }
        public string SigSecret { get; set; }
        public string NotifyURL { get; set; }
        public override string ToString()
        {
            // The text shows OperatorID and OperatorSecret, and the label is spelled
            // OperatorSecoret as written.
            return string.Format("OperatorID={0},OperatorSecoret={1}", OperatorID, OperatorSecret);
        }
    }
    
}
