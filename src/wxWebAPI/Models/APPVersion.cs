/*
 * Holds one app release description as settable properties: package and display names, download
 * URL, notes, a sha1 string, a version name, an integer version code and an integer update value.
 */
using System.Web;

namespace wxWebAPI.Models
{
    public class APPVersion
    {
        public string apkName { get; set; }
        public string appName { get; set; }
        public string downloadUrl { get; set; }
        public string illustrate { get; set; }
        public string sha1 { get; set; }
        public string versionName { get; set; }
        public int versionCode { get; set; }
        public int update { get; set; }
    }
}
