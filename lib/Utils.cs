/*
 * Builds the items for day, month and year drop-downs and formats a date as text. Lang 2 gives
 * Thai month names and Buddhist-era years; any other value gives invariant-culture English names
 * and Gregorian years. exportToExcel writes given HTML to the current response as an Excel
 * download and then ends the response.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace ClsUtils
{
    public class Utils
    {
        // Written out: Mono's th-TH culture has empty month names.
        private static readonly string[] thMonth = { "มกราคม", "กุมภาพันธ์", "มีนาคม", "เมษายน", "พฤษภาคม", "มิถุนายน",
                                                     "กรกฎาคม", "สิงหาคม", "กันยายน", "ตุลาคม", "พฤศจิกายน", "ธันวาคม" };

        public ListItemCollection createDay()
        {
            ListItemCollection items = new ListItemCollection();
            for (int i = 1; i <= 31; i++)
            {
                items.Add(new ListItem(i.ToString(), i.ToString()));
            }
            return items;
        }

        public ListItemCollection createMonth(int lang)
        {
            ListItemCollection items = new ListItemCollection();
            for (int i = 1; i <= 12; i++)
            {
                items.Add(new ListItem(monthName(lang, i), i.ToString()));
            }
            return items;
        }

        // The value is the Gregorian year; the text is the Buddhist-era year in Thai.
        public ListItemCollection createYear(int lang, int count)
        {
            ListItemCollection items = new ListItemCollection();
            int year = DateTime.Now.Year;
            // Lists count years, ascending, ending at the current one: with current year Y, count
            // 5 gives Y-4 through Y, and count 0 or less gives an empty list.
            for (int i = year - count + 1; i <= year; i++)
            {
                items.Add(new ListItem(yearText(lang, i), i.ToString()));
            }
            return items;
        }

        public string convertFullDate(int lang, string day, string month, string year, string separator)
        {
            // Month and year must parse as integers, or Convert throws; a month outside 1 to 12
            // throws from the array or from GetMonthName.
            return day + separator + monthName(lang, Convert.ToInt32(month)) + separator + yearText(lang, Convert.ToInt32(year));
        }

        public void exportToExcel(string html, string fileName)
        {
            HttpResponse response = HttpContext.Current.Response;
            // Clearing first drops any page output already buffered, so the download holds only
            // the wrapped HTML.
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.ContentEncoding = Encoding.UTF8;
            response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
            response.Write("<html><head><meta http-equiv='Content-Type' content='text/html; charset=utf-8'></head><body>");
            response.Write(html);
            response.Write("</body></html>");
            // End stops further processing of the request, so code after this call does not run.
            response.End();
        }

        private string monthName(int lang, int month)
        {
            if (lang == 2)
                return thMonth[month - 1];
            return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
        }

        private string yearText(int lang, int year)
        {
            if (lang == 2)
                return (year + 543).ToString();
            return year.ToString();
        }
    }
}
