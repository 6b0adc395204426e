using System.Net;
using System.Text.RegularExpressions;

// Works the page's form as a browser does, in one cookie session: it posts the hidden fields,
// the selected options, the ticked boxes and text fields of the last page, with the changes given.
public class Browser
{
    static readonly string Url = Environment.GetEnvironmentVariable("PAGE_URL") ?? "http://127.0.0.1:8080/newProductTopSaleReport.aspx";
    readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
    public HttpResponseMessage Response;
    public string Html;
    public Dictionary<string, string> Form;

    public void Open(string query = "") => Read(client.GetAsync(Url + query).Result);

    // A null value leaves the field out, as an unticked box.
    public void Post(string target, params (string Name, string Value)[] changes)
    {
        Form["__EVENTTARGET"] = target;
        foreach (var (name, value) in changes)
        {
            if (value == null) Form.Remove(name); else Form[name] = value;
        }
        Read(client.PostAsync(Url, new FormUrlEncodedContent(Form)).Result);
    }

    void Read(HttpResponseMessage response)
    {
        Response = response;
        Html = response.Content.ReadAsStringAsync().Result;
        Form = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
        {
            var a = Regex.Matches(input.Value, "(\\w+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            if (a["type"] == "submit" || (a["type"] is "checkbox" or "radio" && !a.ContainsKey("checked"))) continue;
            Form[a["name"]] = a.GetValueOrDefault("value", "on");
        }
        foreach (Match select in Regex.Matches(Html, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(select.Value, "<option (selected=\"selected\" )?value=\"([^\"]*)\"");
            var chosen = options.FirstOrDefault(o => o.Groups[1].Success) ?? options.FirstOrDefault();
            if (chosen != null) Form[select.Groups[1].Value] = chosen.Groups[2].Value;
        }
    }

    public string[] Options(string select) =>
        Regex.Matches(Regex.Match(Html, "<select name=\"" + select + "\".*?</select>", RegexOptions.Singleline).Value, ">([^<]*)</option>").Select(m => m.Groups[1].Value).ToArray();

    public string[] Labels(string list) =>
        Regex.Matches(Html, "<label for=\"" + list + "_\\d+\">([^<]*)</label>").Select(m => m.Groups[1].Value).ToArray();

    // The field that a ticked box with this label posts: its name and value.
    public (string, string) Box(string list, string label)
    {
        var box = Regex.Match(Html, "name=\"(" + list + "\\$\\d+)\"[^>]*value=\"([^\"]*)\" /><label for=\"[^\"]*\">" + label + "</label>");
        return (box.Groups[1].Value, box.Groups[2].Value);
    }

    // The cells of each row of the report table.
    public string[][] Rows() =>
        Regex.Matches(Html.Substring(Html.IndexOf("<div id=\"showReport\">")), "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline)
            .Select(r => Regex.Matches(r.Groups[1].Value, "<t[dh][^>]*>(.*?)</t[dh]>").Select(c => c.Groups[1].Value).ToArray()).ToArray();

    public string[] Products() => Rows().Where(r => r.Length == 6 && int.TryParse(r[0], out _)).Select(r => r[2]).ToArray();

    // QTY, amount and % of the product or total row with this title.
    public string[] Row(string title) => Rows().First(r => r.Contains(title))[^3..];
}
