/*
 * Drives the report page over HTTP with Browser and checks its form defaults, the lists that
 * postbacks show or narrow, the report's rows and totals, its chart image and its Excel export
 * against the figures expected for the test data. Each test builds its own Browser objects, so no
 * two tests share a cookie session. Opened gives a freshly loaded page, and Report gives a page
 * that has run the March report. Figures are compared as the page's formatted strings, so rounding
 * and two-decimal output are part of each expectation.
 */
using System.Text.RegularExpressions;
using Xunit;

// The page's jobs and the rules they rest on, through the page as run.sh serves it, on tests/data.sql.
public class PageTests
{
    /// <summary>
    /// The Gregorian year is what the year lists post as a value; ThaiYear, 543 more, is the text
    /// they and the report titles show.
    /// </summary>
    static readonly string Year = DateTime.Now.Year.ToString();
    static readonly string ThaiYear = (DateTime.Now.Year + 543).ToString();

    static Browser Opened()
    {
        var browser = new Browser();
        browser.Open();
        return browser;
    }

    // March of this year, all shops, groups Food and Drink ticked, top 10 by price, then the changes.
    static Browser Report(params (string, string)[] changes) => Report(Opened(), changes);

    /// <summary>
    /// Changes go after the defaults, and Post applies them in order, so a change to the same name
    /// overrides a default: ("ddListMonth", "1") replaces March.
    /// </summary>
    static Browser Report(Browser browser, params (string, string)[] changes)
    {
        // Box reads the group boxes' names and values from the page as it stands, and btnReport
        // stands for the pressed button, with an empty event target.
        browser.Post("", new[] { ("ddListMonth", "3"), ("ddListYear", Year), browser.Box("chkListGroup", "Food"),
            browser.Box("chkListGroup", "Drink"), ("btnReport", "1") }.Concat(changes).ToArray());
        return browser;
    }

    [Fact]
    public void OpenFillsTheForm()
    {
        var page = Opened();
        Assert.Contains("<span id=\"Label2\">ในช่วง :</span>", page.Html);
        Assert.Equal("radioMonth", page.Form["PeriodType"]);
        Assert.Equal(DateTime.Now.Month.ToString(), page.Form["ddListMonth"]);
        // Index 2 is March, because the options run from January in order.
        Assert.Equal("มีนาคม", page.Options("ddListMonth")[2]);
        Assert.Equal(Year, page.Form["ddListYear"]);
        // The fifth year option is expected to be this year in Buddhist-era text, since createYear
        // lists years ascending and ends at the current year.
        Assert.Equal(ThaiYear, page.Options("ddListYear")[4]);
        Assert.Equal(new[] { "All Shop", "Shop A", "Shop B" }, page.Options("ddListShop"));
        Assert.Equal(new[] { "Food", "Drink" }, page.Labels("chkListGroup"));
        Assert.Equal(new[] { "Rice", "Noodle", "Coffee" }, page.Labels("chkListCategory"));
        Assert.Equal(new[] { "Fried Rice", "Rice Box", "Pad Thai", "Latte", "Extra Shot" }, page.Labels("chkListProduct"));
        Assert.Equal(4, page.Options("ddListOrderType").Length);
        // The day list appears only in period mode, and its default is today.
        page.Post("radioPeriod", ("PeriodType", "radioPeriod"));
        Assert.Equal(DateTime.Now.Day.ToString(), page.Form["ddListDay"]);
    }

    [Fact]
    public void PeriodTypeShowsItsLists()
    {
        var page = Opened();
        page.Post("radioYear", ("PeriodType", "radioYear"));
        // Form holds only the lists present in the HTML, and Where keeps the candidates' order, so
        // this checks exactly which of them the page shows.
        Assert.Equal(new[] { "ddListYear" }, new[] { "ddListDay", "ddListMonth", "ddListYear", "ddListDayTo" }.Where(page.Form.ContainsKey));
        page.Post("radioPeriod", ("PeriodType", "radioPeriod"));
        Assert.All(new[] { "ddListDay", "ddListMonth", "ddListYear", "ddListDayTo", "ddListMonthTo", "ddListYearTo" }, name => Assert.True(page.Form.ContainsKey(name)));
        page.Post("radioMonth", ("PeriodType", "radioMonth"));
        Assert.Equal(new[] { "ddListMonth", "ddListYear" }, new[] { "ddListDay", "ddListMonth", "ddListYear", "ddListDayTo" }.Where(page.Form.ContainsKey));
    }

    [Fact]
    public void TickingNarrowsTheLists()
    {
        var page = Opened();
        var rice = page.Box("chkListCategory", "Rice");
        // Posting with the box's own name as target acts as its autopostback, and passing the box
        // as a change ticks it.
        page.Post(rice.Item1, rice);
        Assert.Equal(new[] { "Fried Rice", "Rice Box" }, page.Labels("chkListProduct"));
        var drink = page.Box("chkListGroup", "Drink");
        page.Post(drink.Item1, drink);
        Assert.Equal(new[] { "Coffee" }, page.Labels("chkListCategory"));
        Assert.Equal(new[] { "Latte", "Extra Shot" }, page.Labels("chkListProduct"));
        // Changing the shop rebuilds the category list with all three categories again.
        page.Post("ddListShop", ("ddListShop", "1"));
        Assert.Equal(new[] { "Rice", "Noodle", "Coffee" }, page.Labels("chkListCategory"));
    }

    [Fact]
    public void SelectAllAndClearAll()
    {
        var page = Opened();
        page.Post("ClearAllProductDept");
        Assert.Empty(page.Labels("chkListCategory"));
        Assert.Empty(page.Labels("chkListProduct"));
        // List-all refills the category list from the ticked groups, so both groups are ticked in
        // the same post.
        page.Post("ListAllProductDept", page.Box("chkListGroup", "Food"), page.Box("chkListGroup", "Drink"));
        Assert.Equal(3, page.Labels("chkListCategory").Length);
        page.Post("ClearAllProduct");
        Assert.Empty(page.Labels("chkListProduct"));
        // Ticks every category shown, by label, so that list-all gives all five products.
        page.Post("ListAllProduct", page.Labels("chkListCategory").Select(dept => page.Box("chkListCategory", dept)).ToArray());
        Assert.Equal(5, page.Labels("chkListProduct").Length);
    }

    [Fact]
    public void CreateReport()
    {
        var page = Report();
        // The title spans 1 to 31 March in the Buddhist era, with " - " between the dates; the
        // chart's alt text has no spaces around the dash.
        Assert.Contains("Top Product Sale Report of ทุกร้านค้า(1 มีนาคม " + ThaiYear + " - 31 มีนาคม " + ThaiYear + ")", page.Html);
        // Percentages are of the grand total 360.00: 150/360 gives 41.67 and 10/360 gives 2.78.
        Assert.Contains("%(Base on 360.00)", page.Html);
        Assert.Equal(new[] { "Fried Rice", "Rice Box", "Pad Thai", "Latte", "Extra Shot" }, page.Products());
        Assert.Equal(new[] { "3", "150.00", "41.67" }, page.Row("Fried Rice"));
        Assert.Equal(new[] { "1", "10.00", "2.78" }, page.Row("Extra Shot"));
        Assert.Equal(new[] { "15", "360.00", "100.00" }, page.Row("รวม"));
        // The other row is zero because all five products fit under the default limit of 10.
        Assert.Equal(new[] { "0", "0.00", "0.00" }, page.Row("อื่นๆ"));
        Assert.Equal(new[] { "15", "360.00", "100.00" }, page.Row("รวมทั้งสิ้น"));
        Assert.Contains("id=\"LinkButton1\"", page.Html);
        // No chart is drawn unless chkShowGraph is ticked.
        Assert.DoesNotContain("<img", page.Html);
    }

    [Fact]
    public void DisplayGraph()
    {
        var page = Report(("chkShowGraph", "on"), ("txtLimit", "2"));
        // The pattern matches the img markup of the chart control, at 700 by 550.
        var img = Regex.Match(page.Html, "<img src='data:image/png;base64,([^']+)' width='700' height='550' alt='([^']*)'");
        Assert.Equal("Top Product Sale Report of ทุกร้านค้า(1 มีนาคม " + ThaiYear + "-31 มีนาคม " + ThaiYear + ")", img.Groups[2].Value);
        byte[] png = Convert.FromBase64String(img.Groups[1].Value);
        // A PNG stores its width big-endian in bytes 16 to 19; reading bytes 18 and 19 is enough
        // for widths under 65536.
        Assert.Equal(700, (png[18] << 8) | png[19]);
    }

    [Fact]
    public void ExportToExcel()
    {
        var page = Report();
        page.Post("LinkButton1");
        Assert.Equal("application/vnd.ms-excel", page.Response.Content.Headers.ContentType.MediaType);
        Assert.Matches("^NewProductTopSale_\\d{14}\\.xls$", page.Response.Content.Headers.ContentDisposition.FileName);
        Assert.Contains("<td align='left'>Fried Rice</td>", page.Html);
        Assert.Contains("รวมทั้งสิ้น", page.Html);
        // The export response is the file alone, so it carries none of the page's form fields.
        Assert.DoesNotContain("__VIEWSTATE", page.Html);
    }

    [Fact]
    public void ReopenByPageLink()
    {
        var page = Opened();
        page.Post("ddListShop", ("ddListShop", "1"));
        // With Shop A selected, this runs a year report sorted by order type 1, limited to one
        // row, with only Coffee ticked.
        page.Post("", ("PeriodType", "radioYear"), ("ddListOrderType", "1"), ("txtLimit", "1"), page.Box("chkListCategory", "Coffee"), ("btnReport", "1"));
        Assert.Equal(new[] { "Latte" }, page.Products());
        // A plain GET in the same cookie session is expected to rebuild the last report and
        // restore the form as it was posted.
        page.Open("?page=2");
        Assert.Equal(new[] { "Latte" }, page.Products());
        Assert.Equal(new[] { "12", "260.00", "100.00" }, page.Row("รวมทั้งสิ้น"));
        Assert.Equal(("radioYear", "1", "1", "1"), (page.Form["PeriodType"], page.Form["ddListShop"], page.Form["ddListOrderType"], page.Form["txtLimit"]));
        // The Coffee box posts as chkListCategory$2 with value 3.
        Assert.Contains(KeyValuePair.Create("chkListCategory$2", "3"), page.Form);
    }

    [Fact]
    public void SortOrders()
    {
        // Each order type is expected to give its own order of the same five March products.
        Assert.Equal(new[] { "Latte", "Rice Box", "Fried Rice", "Pad Thai", "Extra Shot" }, Report(("ddListOrderType", "1")).Products());
        Assert.Equal(new[] { "Extra Shot", "Latte", "Pad Thai", "Rice Box", "Fried Rice" }, Report(("ddListOrderType", "2")).Products());
        Assert.Equal(new[] { "Extra Shot", "Pad Thai", "Fried Rice", "Rice Box", "Latte" }, Report(("ddListOrderType", "3")).Products());
    }

    [Fact]
    public void PeriodBounds()
    {
        var year = Report(("PeriodType", "radioYear"));
        // The year's grand total is 560.00: 250/560 gives 44.64 and 60/560 gives 10.71.
        Assert.Equal(new[] { "9", "250.00", "44.64" }, year.Row("Latte"));
        Assert.Equal(new[] { "2", "60.00", "10.71" }, year.Row("Pad Thai"));
        // Only Pad Thai sold in the previous year.
        var lastYear = Report(("PeriodType", "radioYear"), ("ddListYear", (DateTime.Now.Year - 1).ToString()));
        Assert.Equal(new[] { "Pad Thai" }, lastYear.Products());
        // The range 20 March to 1 April crosses a month end and is expected to total 340.00.
        var period = Report(("PeriodType", "radioPeriod"), ("ddListDay", "20"), ("ddListMonth", "3"), ("ddListYear", Year),
            ("ddListDayTo", "1"), ("ddListMonthTo", "4"), ("ddListYearTo", Year));
        Assert.Equal(new[] { "Latte", "Rice Box", "Fried Rice", "Extra Shot" }, period.Products());
        Assert.Equal(new[] { "11", "340.00", "100.00" }, period.Row("รวมทั้งสิ้น"));
    }

    [Fact]
    public void LimitGivesSubTotalOtherAndGrandTotal()
    {
        // With limit 2, the top two make the subtotal 240 (66.67%), the rest go to other at 120
        // (33.33%), and the grand total stays 360.
        var page = Report(("txtLimit", "2"));
        Assert.Equal(new[] { "Fried Rice", "Rice Box" }, page.Products());
        Assert.Equal(new[] { "7", "240.00", "66.67" }, page.Row("รวม"));
        Assert.Equal(new[] { "8", "120.00", "33.33" }, page.Row("อื่นๆ"));
        Assert.Equal(new[] { "15", "360.00", "100.00" }, page.Row("รวมทั้งสิ้น"));
    }

    [Fact]
    public void GroupDeptAndProductBranches()
    {
        // Each case ticks a single box in one list on a fresh page, so a group, a category or a
        // product alone decides the products reported.
        foreach (var (list, label, products) in new[] { ("chkListGroup", "Drink", "Latte,Extra Shot"), ("chkListCategory", "Noodle", "Pad Thai"), ("chkListProduct", "Latte", "Latte") })
        {
            var page = Opened();
            page.Post("", ("ddListMonth", "3"), ("ddListYear", Year), page.Box(list, label), ("btnReport", "1"));
            Assert.Equal(products.Split(','), page.Products());
        }
    }

    [Fact]
    public void ShopFilter()
    {
        var page = Opened();
        page.Post("ddListShop", ("ddListShop", "1"));
        // Report reuses this Browser, and its changes leave ddListShop at 1, so Shop A stays
        // selected.
        Report(page);
        Assert.Contains("Top Product Sale Report of Shop A(", page.Html);
        Assert.Equal(new[] { "Fried Rice", "Pad Thai", "Latte", "Extra Shot" }, page.Products());
        Assert.Equal(new[] { "10", "220.00", "100.00" }, page.Row("รวมทั้งสิ้น"));
    }

    [Fact]
    public void NothingTickedGivesTheAlert()
    {
        var page = Opened();
        // Pressing report on the form as first opened is expected to give the Thai alert and no
        // report rows.
        page.Post("", ("btnReport", "1"));
        Assert.Contains("alert('ไม่มีการเลือกข้อมูลสินค้า');", page.Html);
        Assert.Empty(page.Rows());
    }

    [Fact]
    public void NoSalesGivesNoData()
    {
        // January has no sales, so the table holds the single no-data cell and no product rows.
        var page = Report(("ddListMonth", "1"));
        Assert.Contains(page.Rows(), row => row.SequenceEqual(new[] { "ไม่มีข้อมูล" }));
        Assert.Empty(page.Products());
    }
}
