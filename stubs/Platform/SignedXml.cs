// The XML messages of WeChat Pay and of the SwiftPass gateway, as both stand-ins here read and answer
// them: <xml><name>value</name>…</xml>, signed as WeChat Pay signs (non-empty fields but sign, sorted by
// name, as k=v&…&key=KEY; MD5, upper-case hex).
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Platform;

static class SignedXml
{
    // The request's fields, or null when the body is not XML.
    public static async Task<SortedDictionary<string, string>> Read(HttpRequest request)
    {
        var fields = new SortedDictionary<string, string>(StringComparer.Ordinal);
        try
        {
            foreach (XElement element in XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync()).Root.Elements())
                fields[element.Name.LocalName] = element.Value;
        }
        catch (System.Xml.XmlException)
        {
            return null;
        }
        return fields;
    }

    public static string MakeSign(SortedDictionary<string, string> fields, string key)
    {
        string text = string.Join("&", fields.Where(f => f.Key != "sign" && !string.IsNullOrEmpty(f.Value)).Select(f => f.Key + "=" + f.Value)) + "&key=" + key;
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }

    public static IResult Xml(SortedDictionary<string, string> fields)
    {
        var xml = new XElement("xml", fields.Where(f => f.Value != null).Select(f => new XElement(f.Key, f.Value)));
        return Results.Content(xml.ToString(SaveOptions.DisableFormatting), "text/xml", Encoding.UTF8);
    }
}
