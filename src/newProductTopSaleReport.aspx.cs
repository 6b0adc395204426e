/*
 * Builds a web report that ranks products by sales over a chosen month, year or date range, for
 * one shop or for all shops, filtered through a cascading choice of product groups, departments
 * and products. A change of shop reloads the groups, which reloads the departments, which reloads
 * the products, and each load stores its full ID list in session for later "all" lookups. The
 * report action reads the filters, saves them to session, picks the product set, runs one
 * aggregate sales query, then renders an HTML table, an optional pie chart or an Excel export. A
 * request with a page query string replays the saved session filters to rebuild the same report.
 */
using System; 
using System.Data; 
using System.Configuration; 
using System.Web; 
using System.Web.Security; 
using System.Web.UI; 
using System.Web.UI.WebControls; 
using System.Web.UI.WebControls.WebParts; 
using System.Web.UI.HtmlControls; 
using MySql.Data.MySqlClient;  
using WebChart;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

public partial class Reports_newProductTopSaleReport : System.Web.UI.Page
{
    /// <summary>
    /// Page_Load replaces this with the connection from db.EstablishConnection, and Page_Unload
    /// closes it. Every query helper passes it to db.List, so no list or report method can run
    /// before Page_Load has set it.
    /// </summary>
    private MySqlConnection conn = new MySqlConnection();
    private POSMySQL.POSControl.CDBUtil db = new POSMySQL.POSControl.CDBUtil();
    private ClsUtils.Utils util = new ClsUtils.Utils();
    private BackOfficeClass.Configuration.CCategory getInfo = new BackOfficeClass.Configuration.CCategory();
    /// <summary>
    /// Holds the last alert JavaScript built by btnClick when nothing is selected. The same text is
    /// also registered directly as a client script block.
    /// </summary>
    public string script = "";
    /// <summary>
    /// Inline background colours for the column header row and the three summary rows of the
    /// generated table.
    /// </summary>
    public string columnHeaderColor = "#507093";
    public string summaryColor = "#EBEBEB";

    protected void Page_Load(object sender, EventArgs e)
    {
        // Cleared on every request so an error shows only for the request that raised it. The
        // export link stays hidden until createTopSaleReportTable produces a report.
        lbError.Text = "";
        LinkButton1.Visible = false;

        // Language defaults to 2, which every text switch on this page treats as Thai. Any other
        // value gives English.
        if (Session["LangID"] == null)
        {
            Session["LangID"] = 2;
        }
        try
        {
            int lang = Convert.ToInt32(Session["LangID"]);
            setTheme(lang);
            conn = db.EstablishConnection();

            // The first load fills every dropdown and checkbox list. The call with "-1" loads the
            // groups of all shops, and that cascades into departments and products, so all three
            // lists start fully populated.
            if (!IsPostBack)
            {
                createDDListDay();
                createDDListMonth(lang);
                createDDListYear(lang);
                createDDListShop();
                createChkListProductGroup("-1"); 
                createDDListOrderBy(lang);

                // PagePeriodType is saved by btnClick. Restoring it here shows the same period
                // controls as the last report, with month mode as the default when nothing is
                // saved.
                if (Session["PagePeriodType"] == null)
                {
                    radioMonth.Checked = true;
                    ddListDay.Visible = false;
                    ddListMonth.Visible = true;
                    ddListYear.Visible = true;
                    toPeriod.Visible = false;
                }
                else
                {
                    if (Session["PagePeriodType"].ToString() == "month")
                    {
                        radioMonth.Checked = true;
                        ddListDay.Visible = false;
                        ddListMonth.Visible = true;
                        ddListYear.Visible = true;
                        toPeriod.Visible = false;
                    }
                    else if (Session["PagePeriodType"].ToString() == "year")
                    {
                        radioYear.Checked = true;
                        ddListDay.Visible = false;
                        ddListMonth.Visible = false;
                        ddListYear.Visible = true;
                        toPeriod.Visible = false;
                    }
                    else if (Session["PagePeriodType"].ToString() == "period")
                    {
                        radioPeriod.Checked = true;
                        ddListDay.Visible = true;
                        ddListMonth.Visible = true;
                        ddListYear.Visible = true;
                        toPeriod.Visible = true;
                    }
                }

                // A page query string means the report is rebuilt from the filters that btnClick
                // stored in session. All those keys must exist, or ToString on a missing key
                // throws, and the catch below shows that in the error label.
                if (Request.QueryString.Get("page") != null)
                {
                    int page = Convert.ToInt32(Request.QueryString.Get("page"));
                    string shop = Session["shopID"].ToString();
                    // The stored ID lists are comma-joined values quoted by quoteValue, such as
                    // "'5','7'", so splitting gives "'5'" and "'7'".
                    string[] grouparry = Session["productGroupID"].ToString().Split(',');
                    string[] deptarry = Session["productDeptID"].ToString().Split(',');
                    string[] productarry = Session["productID"].ToString().Split(',');
                    bool export = false;

                    ddListShop.SelectedValue = shop;
                    ddListOrderType.SelectedValue = Session["PageOrderBy"].ToString();
                    txtLimit.Text = Session["PageLimit"].ToString();

                    // Selecting these dropdown values throws if a saved value is no longer among
                    // the list items, so the saved period must fall within the lists built above.
                    if (Session["periodType"].ToString() == "month")
                    {
                        radioMonth.Checked = true;
                        ddListMonth.SelectedValue = Session["month"].ToString();
                        ddListYear.SelectedValue = Session["year"].ToString();
                    }
                    else if (Session["periodType"].ToString() == "year")
                    {
                        radioYear.Checked = true;
                        ddListYear.SelectedValue = Session["year"].ToString();
                    }
                    else if (Session["periodType"].ToString() == "period")
                    {
                        radioPeriod.Checked = true;
                        ddListDay.SelectedValue = Session["day"].ToString();
                        ddListMonth.SelectedValue = Session["month"].ToString();
                        ddListYear.SelectedValue = Session["year"].ToString();
                        ddListDayTo.SelectedValue = Session["dayTo"].ToString();
                        ddListMonthTo.SelectedValue = Session["monthTo"].ToString();
                        ddListYearTo.SelectedValue = Session["yearTo"].ToString();
                    }

                    if (Session["productGroupID"].ToString() != "")
                    {
                        # region selected group
                        // A first entry of exactly "-1" selects every item. Otherwise Substring
                        // drops the first and last character, the quotes, so "'5'" becomes "5" and
                        // can be compared with the item values.
                        if (grouparry[0] == "-1")
                        {
                            for (int i = 0; i < chkListGroup.Items.Count; i++)
                            {
                                chkListGroup.Items[i].Selected = true;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < grouparry.Length; j++)
                            {
                                for (int i = 0; i < chkListGroup.Items.Count; i++)
                                {
                                    if (grouparry[j].Substring(1, grouparry[j].Length - 2) == chkListGroup.Items[i].Value)
                                    {
                                        chkListGroup.Items[i].Selected = true;
                                    }
                                }
                            }
                        } 
                        #endregion
                    }
                    // Departments and products are restored the same way. Their lists were filled
                    // above from the groups of all shops, so saved IDs from any shop can still
                    // find a matching item.
                    if (Session["productDeptID"].ToString() != "")
                    {
                        # region selected dept
                        if (deptarry[0] == "-1")
                        {
                            for (int i = 0; i < chkListCategory.Items.Count; i++)
                            {
                                chkListCategory.Items[i].Selected = true;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < deptarry.Length; j++)
                            {
                                for (int i = 0; i < chkListCategory.Items.Count; i++)
                                {
                                    if (deptarry[j].Substring(1, deptarry[j].Length - 2) == chkListCategory.Items[i].Value)
                                    {
                                        chkListCategory.Items[i].Selected = true;
                                    }
                                }
                            }
                        } 
                        #endregion
                    }
                    if (Session["productID"].ToString() != "")
                    {
                        # region selected product
                        if (productarry[0] == "-1")
                        {
                            for (int i = 0; i < chkListProduct.Items.Count; i++)
                            {
                                chkListProduct.Items[i].Selected = true;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < productarry.Length; j++)
                            {
                                for (int i = 0; i < chkListProduct.Items.Count; i++)
                                {
                                    if (productarry[j].Substring(1, productarry[j].Length - 2) == chkListProduct.Items[i].Value)
                                    {
                                        chkListProduct.Items[i].Selected = true;
                                    }
                                }
                            }
                        } 
                        #endregion
                    }

                    // Runs the report just as the report button does, without exporting.
                    btnClick(export, page);
                }
            }
            else
            {
                #region on post back
                // On a postback, the event target and argument fields posted with the form name
                // the source. The targets below are compared as literal strings rather than as
                // control references.
                string eventSource = "";
                if (Request[postEventSourceID] == null)
                    eventSource = string.Empty;
                else
                    eventSource = Request[postEventSourceID];

                string eventArgument = "";
                if (Request[postEventArgumentID] == null)
                    eventArgument = string.Empty;
                else
                    eventArgument = Request[postEventArgumentID];

                // ListAllProductDept reloads departments, and through the cascade products, for
                // every group from the last load, using the unquoted ID list in ListAllGroup. An
                // empty list only clears both lower lists.
                if (eventSource == "ListAllProductDept")
                {
                    if (Session["ListAllGroup"].ToString() != "")
                    {
                        createChkListProductDept(Session["ListAllGroup"].ToString());
                    }
                    else
                    {
                        chkListCategory.Items.Clear();
                        chkListProduct.Items.Clear();
                    }
                }
                else if (eventSource == "ClearAllProductDept")
                {
                    chkListCategory.Items.Clear();
                    chkListProduct.Items.Clear();
                }

                // This is checked apart from the department branch. ListAllDept holds the
                // department IDs saved by the last createChkListProductDept call.
                if (eventSource == "ListAllProduct")
                {
                    createChkListProduct(Session["ListAllDept"].ToString());
                }
                else if (eventSource == "ClearAllProduct")
                {
                    chkListProduct.Items.Clear();
                }
                #endregion
            }
        }
        catch (Exception ex)
        {
            // Any exception during load, including one from a replayed report, is shown with its
            // stack trace in the error label instead of propagating.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    protected void Page_Unload(object sender, EventArgs e) 
    {
        conn.Close();
    }

    /// <summary>
    /// Sets the fixed captions. Language 2 gives Thai captions and every other value gives English,
    /// while the title text is the same in both.
    /// </summary>
    protected void setTheme(int lang)
    {
        if (lang == 2)
        {
            Label1.Text = "Product Top Sale";
            Label2.Text = "ในช่วง :";
            radioMonth.Text = "เดือน";
            radioYear.Text = "ปี";
            radioPeriod.Text = "ช่วงเวลา";
            Label3.Text = "ระบุร้านค้า :";
            Label4.Text = "ระบุกลุ่มสินค้า";
            Label5.Text = "ระบุหมวดสินค้า";
            Label6.Text = "ระบุสินค้า";
            Label7.Text = "เรียงตาม";
            btnReport.Text = "เรียกดู";
            chkShowGraph.Text = "แสดงแผนภูมิ";
        }
        else
        {
            Label1.Text = "Product Top Sale";
            Label2.Text = "Period Type :";
            radioMonth.Text = "Month";
            radioYear.Text = "Year";
            radioPeriod.Text = "Period";
            Label3.Text = "Shop :";
            Label4.Text = "Product Group";
            Label5.Text = "Product Dept";
            Label6.Text = "Product";
            Label7.Text = "Order By";
            btnReport.Text = "Create Report";
            chkShowGraph.Text = "Display Graph";
        }
    }
    /// <summary>
    /// Two separate collections are built so the start and end lists hold distinct ListItem
    /// objects. Setting SelectedValue to a value that is not in a list throws, so the created
    /// values must include DateTime.Now.Day.ToString(), such as "7" and not "07".
    /// </summary>
    protected void createDDListDay()
    {
        ListItemCollection dayItem = util.createDay();
        ListItemCollection dayToItem = util.createDay();

        for (int i = 0; i < dayItem.Count; i++)
        {
            ddListDay.Items.Add(dayItem[i]);
        }
        for (int i = 0; i < dayToItem.Count; i++)
        {
            ddListDayTo.Items.Add(dayToItem[i]);
        }

        ddListDay.SelectedValue = DateTime.Now.Day.ToString();
        ddListDayTo.SelectedValue = DateTime.Now.Day.ToString();
    }
    /// <summary>
    /// Month lists follow the same pattern. Their default is the current month number as text,
    /// which must be among the values from util.createMonth.
    /// </summary>
    protected void createDDListMonth(int lang)
    {
        ListItemCollection monthItem = util.createMonth(lang);
        ListItemCollection monthToItem = util.createMonth(lang);

        for (int i = 0; i < monthItem.Count; i++)
        {
            ddListMonth.Items.Add(monthItem[i]);
        }
        for (int i = 0; i < monthToItem.Count; i++)
        {
            ddListMonthTo.Items.Add(monthToItem[i]);
        }

        ddListMonth.SelectedValue = DateTime.Now.Month.ToString();
        ddListMonthTo.SelectedValue = DateTime.Now.Month.ToString();
    }
    protected void createDDListYear(int lang)
    {
        // Both year lists come from util.createYear with 5 and default to the current year, which
        // must be among the created values for SelectedValue to succeed.
        ListItemCollection yearItem = util.createYear(lang, 5);
        ListItemCollection yearToItem = util.createYear(lang, 5);


        for (int i = 0; i < yearItem.Count; i++)
        {
            ddListYear.Items.Add(yearItem[i]);
        }
        for (int i = 0; i < yearToItem.Count; i++)
        {
            ddListYearTo.Items.Add(yearToItem[i]);
        }

        ddListYear.SelectedValue = DateTime.Now.Year.ToString();
        ddListYearTo.SelectedValue = DateTime.Now.Year.ToString();
    }
    protected void createDDListShop()
    {
        // Shops come from GetProductLevelAccess, filtered by the staff role in session. The extra
        // first item "All Shop" is inserted after binding with value -1, which every query helper
        // treats as no shop filter.
        DataTable rs = getInfo.GetProductLevelAccess(-999, Convert.ToInt32(Session["StaffRole"]), conn);
        ddListShop.DataSource = rs;
        ddListShop.DataTextField = "ProductLevelName";
        ddListShop.DataValueField = "ProductLevelID";
        ddListShop.DataBind();
        ddListShop.Items.Insert(0, "All Shop");
        ddListShop.Items[0].Value = "-1";
    }
    /// <summary>
    /// A shopId of -1 loads the groups of all shops. Any other value is escaped and quoted to
    /// filter on ProductLevelID. The unquoted IDs of all loaded groups are joined, so rows with IDs
    /// 3 and 8 give "3,8".
    /// </summary>
    protected void createChkListProductGroup(string shopId)
    {
        string resultID = "";
        string sql = "SELECT * FROM productgroup WHERE deleted = 0";
        if (shopId != "-1")
            sql += " and ProductLevelID in(" + quoteValue(shopId) + ")";
        DataTable rs = db.List(sql, conn);

        chkListGroup.DataSource = rs;
        chkListGroup.DataTextField = "ProductGroupName";
        chkListGroup.DataValueField = "ProductGroupID";
        chkListGroup.DataBind();

        int count = 0;
        for (int i = 0; i < rs.Rows.Count; i++)
        {
            count += 1;
            if (count != 1)
                resultID += ",";
            resultID += rs.Rows[i]["ProductGroupID"].ToString();            
        }

        // A non-empty list is stored as ListAllGroup and cascades into departments. With no
        // groups, ListAllGroup becomes an empty string, which the ListAllProductDept postback
        // treats as nothing to load, and the lower lists are cleared.
        if (resultID != "")
        {
            Session["ListAllGroup"] = resultID;
            createChkListProductDept(resultID);
        }
        else
        {
            Session["ListAllGroup"] = resultID;
            chkListCategory.Items.Clear();
            chkListProduct.Items.Clear();
        }
    }
    /// <summary>
    /// groupId is placed into IN(...) as given, so callers pass a comma list of IDs: unquoted from
    /// ListAllGroup, or quoted from the group selection handler. Only the exact value -1 skips the
    /// filter.
    /// </summary>
    protected void createChkListProductDept(string groupId)
    {
        string resultId = "";
        string sql = "SELECT * FROM productdept WHERE deleted = 0";
        if (groupId != "-1")
            sql += " and ProductGroupID in(" + groupId + ")";
        DataTable rs = db.List(sql, conn);

        chkListCategory.DataSource = rs;
        chkListCategory.DataTextField = "ProductDeptName";
        chkListCategory.DataValueField = "ProductDeptID";
        chkListCategory.DataBind();

        int count = 0;
        for (int i = 0; i < rs.Rows.Count; i++)
        {
            count += 1;
            if (count != 1)
                resultId += ",";
            resultId += rs.Rows[i]["ProductDeptID"].ToString();
        }

        // Stores the joined department IDs as ListAllDept and cascades into products. An empty
        // result clears the product list instead.
        if (resultId != "")
        {
            Session["ListAllDept"] = resultId;
            createChkListProduct(resultId);
        }
        else
        {
            Session["ListAllDept"] = resultId;
            chkListProduct.Items.Clear();
            chkListProduct.Items.Clear();
        }
    }
    /// <summary>
    /// Binds the products of the given departments and stores all their IDs, comma-joined and
    /// unquoted, in ListAllProduct. An empty result binds an empty list and stores an empty string.
    /// </summary>
    protected void createChkListProduct(string deptId)
    {
        string resultId = "";
        string sql = "SELECT * FROM products WHERE deleted = 0";
        if (deptId != "-1")
            sql += " and ProductDeptID in(" + deptId + ")";
        DataTable rs = db.List(sql, conn);

        chkListProduct.DataSource = rs;
        chkListProduct.DataTextField = "ProductName";
        chkListProduct.DataValueField = "ProductID";
        chkListProduct.DataBind();

        int count = 0;
        for (int i = 0; i < rs.Rows.Count; i++)
        {
            count += 1;
            if (count != 1)
                resultId += ",";
            resultId += rs.Rows[i]["ProductID"].ToString();
        }

        Session["ListAllProduct"] = resultId;
    }
    /// <summary>
    /// The codes 0 to 3 are the orderBy values that getTopSaleReport maps to net price or quantity,
    /// descending for 0 and 1 and ascending for 2 and 3. The two text arrays must stay
    /// index-aligned with val.
    /// </summary>
    protected void createDDListOrderBy(int lang)
    {
        string[] thText = { "ขายสินค้าได้สูงสุดตามราคา", "ขายสินค้าได้สูงสุดตามจำนวน",
                            "ขายสินค้าได้ต่ำสุดตามราคา", "ขายสินค้าได้ต่ำสุดตามจำนวน"};
        string[] enText = { "Top Product Sale by Price", "Top Product Sale by QTY",
                            "Lowest Product Sale by Price", "Lowest Product Sale by QTY" };
        string[] val = { "0", "1", "2", "3" };

        string text = "";
        for (int i = 0; i < enText.Length; i++)
        {
            text = enText[i];
            if (lang == 2)
            {
                text = thText[i];
            }
            ddListOrderType.Items.Insert(i, text);
            ddListOrderType.Items[i].Value = val[i];
        }
    }

    /// <summary>
    /// The report button always renders page 1 on screen.
    /// </summary>
    protected void btnReport_Click(object sender, EventArgs e)
    {
        int page = 1;
        bool export = false;
        btnClick(export, page);
    }
    /// <summary>
    /// Reads every filter and saves it to session so a page link can replay it. It then resolves
    /// the group, department and product tables, queries sales and hands everything to
    /// createTopSaleReportTable. isExport chooses an Excel download over on-page HTML.
    /// </summary>
    protected void btnClick(bool isExport, int page)
    {
        showReport.InnerHtml = "";
        string day = "";
        string month = "";
        string year = "";
        string dayTo = "";
        string monthTo = "";
        string yearTo = "";
        string groupID = "";
        string deptID = "";
        string prodID = "";
        string shopId = ddListShop.SelectedValue;
        string showStart = "";
        string showEnd = "";
        string periodType = "";
        int lang = Convert.ToInt32(Session["LangID"]);
        Session["shopID"] = shopId;

        string orderBy = ddListOrderType.SelectedValue;
        Session["PageOrderBy"] = orderBy;
        string limitShow = txtLimit.Text;
        Session["PageLimit"] = limitShow;
        // If no period radio is checked, showStart and showEnd stay empty, so the sales query has
        // no date bounds.
        if (radioMonth.Checked)
        {
            #region Monthly
            periodType = "month";
            month = ddListMonth.SelectedValue;
            year = ddListYear.SelectedValue;

            Session["periodType"] = "month";
            Session["day"] = "1";
            Session["month"] = month;
            Session["year"] = year;
            // The end day is the length of the month, so month 2 of a non-leap year gives 28, and
            // the session end date matches showEnd.
            Session["dayTo"] = DateTime.DaysInMonth(Convert.ToInt32(year), Convert.ToInt32(month));
            Session["monthTo"] = month;
            Session["yearTo"] = year;

            // Dates are yyyy-MM-dd strings with zero padding, so month 3 becomes "03". The end day
            // in showEnd is not padded, but DaysInMonth is always 28 or more, so it always has two
            // digits.
            showStart = String.Format("{0:0000}", Convert.ToInt32(year)) + "-" + String.Format("{0:00}", Convert.ToInt32(month)) + "-" + "01";
            showEnd = String.Format("{0:0000}", Convert.ToInt32(year)) + "-" + String.Format("{0:00}", Convert.ToInt32(month)) + "-" + DateTime.DaysInMonth(Convert.ToInt32(year), Convert.ToInt32(month));
            #endregion
        }
        else if (radioYear.Checked)
        {
            #region Yearly
            periodType = "year";
            year = ddListYear.SelectedValue;

            Session["periodType"] = "year";
            Session["day"] = "1";
            Session["month"] = "1";
            Session["year"] = year;
            // Year mode covers day 1 of month 1 through day 31 of month 12 of the chosen year.
            Session["dayTo"] = "31";
            Session["monthTo"] = "12";
            Session["yearTo"] = year;

            showStart = String.Format("{0:0000}", Convert.ToInt32(year)) + "-" + "01" + "-" + "01";
            showEnd = String.Format("{0:0000}", Convert.ToInt32(year)) + "-" + "12" + "-" + "31";
            #endregion
        }
        else if (radioPeriod.Checked)
        {
            #region Period
            periodType = "period";
            day = ddListDay.SelectedValue;
            month = ddListMonth.SelectedValue;
            year = ddListYear.SelectedValue;
            dayTo = ddListDayTo.SelectedValue;
            monthTo = ddListMonthTo.SelectedValue;
            yearTo = ddListYearTo.SelectedValue;

            Session["periodType"] = "period";
            Session["day"] = ddListDay.SelectedValue;
            Session["month"] = ddListMonth.SelectedValue;
            Session["year"] = ddListYear.SelectedValue;
            Session["dayTo"] = ddListDayTo.SelectedValue;
            Session["monthTo"] = ddListMonthTo.SelectedValue;
            Session["yearTo"] = ddListYearTo.SelectedValue;

            // Neither end of the period is compared with the other. With the start after the end,
            // the two SaleDate bounds together exclude every sale.
            showStart = String.Format("{0:0000}", Convert.ToInt32(year)) + "-" + String.Format("{0:00}", Convert.ToInt32(month)) + "-" + String.Format("{0:00}", Convert.ToInt32(day));
            showEnd = String.Format("{0:0000}", Convert.ToInt32(yearTo)) + "-" + String.Format("{0:00}", Convert.ToInt32(monthTo)) + "-" + String.Format("{0:00}", Convert.ToInt32(dayTo));
            #endregion
        }

        // Saved so the next first load shows the same period controls.
        Session["PagePeriodType"] = periodType;

        // Selected values are escaped and quoted, such as "'4','9'". Page_Load strips these quotes
        // when restoring. An empty string means nothing is selected at that level.
        int count = 0;
        for (int i = 0; i < chkListGroup.Items.Count; i++)
        {
            if (chkListGroup.Items[i].Selected == true)
            {
                count += 1;
                if (count != 1)
                    groupID += ",";
                groupID += quoteValue(chkListGroup.Items[i].Value);
            }
        }
        Session["productGroupID"] = groupID;

        count = 0;
        for (int i = 0; i < chkListCategory.Items.Count; i++)
        {
            if (chkListCategory.Items[i].Selected == true)
            {
                count += 1;
                if (count != 1)
                    deptID += ",";
                deptID += quoteValue(chkListCategory.Items[i].Value);
            }
        }
        Session["productDeptID"] = deptID;

        count = 0;
        for (int i = 0; i < chkListProduct.Items.Count; i++)
        {
            if (chkListProduct.Items[i].Selected == true)
            {
                count += 1;
                if (count != 1)
                    prodID += ",";
                prodID += quoteValue(chkListProduct.Items[i].Value);
            }
        }
        Session["productID"] = prodID;

        DataTable rsGroup = new DataTable();
        DataTable rsDept = new DataTable();
        DataTable rsProduct = new DataTable();
        DataTable rsTopSale = new DataTable();

        string shopName = "";
        // A specific shop's name is read from the first matching productlevel row, so an ID with
        // no undeleted row makes Rows[0] throw.
        if (shopId != "-1")
        {
            DataTable rsShop = getProductLevelData(shopId);
            shopName = rsShop.Rows[0]["ProductLevelName"].ToString();
        }
        else if (lang == 2)
        {
            shopName = "ทุกร้านค้า";
        }
        else
        {
            shopName = "All Shop";
        }

        // The most specific level with a selection decides the product set. Groups alone give all
        // products of those groups; departments without products give the products of those
        // departments; any selected products give exactly those. An upper level with nothing
        // selected falls back to ListAllGroup or ListAllDept for its table.
        if (groupID != "" && deptID == "" && prodID == "")
        {
            rsGroup = getProductGroupData(groupID);

            if (groupID == "-1")
            {
                rsDept = getProductDeptDataFromGroup(Session["ListAllGroup"].ToString());
                rsProduct = getProductDataFromGroup(Session["ListAllGroup"].ToString());
            }
            else
            {
                rsDept = getProductDeptDataFromGroup(groupID);
                rsProduct = getProductDataFromGroup(groupID);
            }
        }
        else if (deptID != "" && prodID == "")
        {
            if (groupID == "")
            {
                rsGroup = getProductGroupData(Session["ListAllGroup"].ToString());
            }
            else
            {
                rsGroup = getProductGroupData(groupID);
            }
            rsDept = getProductDeptData(deptID);
            rsProduct = getProductDataFromDept(deptID);
        }
        else if (prodID != "")
        {
            if (groupID == "")
            {
                rsGroup = getProductGroupData(Session["ListAllGroup"].ToString());
            }
            else
            {
                rsGroup = getProductGroupData(groupID);
            }
            if (deptID == "")
            {
                rsDept = getProductDeptData(Session["ListAllDept"].ToString());
            }
            else
            {
                rsDept = getProductDeptData(deptID);
            }
            rsProduct = getProductData(prodID);
        }
        else
        {
            // With nothing selected at any level, a localized alert is registered and the method
            // returns before any sales query.
            if (lang == 2)
            {
                script = "alert('" + "ไม่มีการเลือกข้อมูลสินค้า" + "');";
            }
            else
            {
                script = "alert('" + "Please select product." + "');";
            }
            Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "Alert", script, true);
            return;
        }

        // The sales query is limited to the product IDs in rsProduct. rsGroup and rsDept are
        // passed on, but only the rsTopSale rows are written into the table.
        rsTopSale = getTopSaleReport(showStart, showEnd, shopId, rsProduct, orderBy);

        // The displayed range comes from the day, month and year just saved in session, formatted
        // by util.convertFullDate for the current language.
        createTopSaleReportTable(isExport, rsGroup, rsDept, rsProduct, rsTopSale, lang, page, limitShow, util.convertFullDate(lang, Session["day"].ToString(), Session["month"].ToString(), Session["year"].ToString(), " "), util.convertFullDate(lang, Session["dayTo"].ToString(), Session["monthTo"].ToString(), Session["yearTo"].ToString(), " "), shopName);
    }

    protected void ddListShop_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Reloads the groups of the chosen shop, which reloads departments and products in turn.
        createChkListProductGroup(ddListShop.SelectedValue);
    }
    /// <summary>
    /// Rebuilds the products from the departments now checked, using escaped, quoted IDs. With
    /// nothing checked, the product list is cleared.
    /// </summary>
    protected void chkListCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        string resultId = "";
        int count = 0;
        for (int i = 0; i < chkListCategory.Items.Count; i++)
        {
            if (chkListCategory.Items[i].Selected == true)
            {
                count += 1;
                if (count != 1)
                    resultId += ",";
                resultId += quoteValue(chkListCategory.Items[i].Value);
            }
        }
        if (resultId == "")
        {
            chkListProduct.Items.Clear();
        }
        else
        {
            createChkListProduct(resultId);
        }
    }
    /// <summary>
    /// Rebuilds the departments, and through them the products, from the groups now checked. With
    /// nothing checked, both lower lists are cleared.
    /// </summary>
    protected void chkListGroup_SelectedIndexChanged(object sender, EventArgs e)
    {
        string resultId = "";
        int count = 0;
        for (int i = 0; i < chkListGroup.Items.Count; i++)
        {
            if (chkListGroup.Items[i].Selected == true)
            {
                count += 1;
                if (count != 1)
                    resultId += ",";
                resultId += quoteValue(chkListGroup.Items[i].Value);
            }
        }
        if (resultId == "")
        {
            chkListCategory.Items.Clear();
            chkListProduct.Items.Clear();
        }
        else
        {
            createChkListProductDept(resultId);
        }
    }
    protected void LinkButton1_Click(object sender, EventArgs e)
    {
        // The export link reruns the same report with export on, so the HTML is downloaded instead
        // of shown.
        int page = 1;
        bool export = true;
        btnClick(export, page);
    }
    /// <summary>
    /// The three radio handlers set the same visibility as the Page_Load restore: month shows month
    /// and year, year shows only year, and period shows the full start and end dates.
    /// </summary>
    protected void radioMonth_CheckedChanged(object sender, EventArgs e)
    {
        ddListDay.Visible = false;
        ddListMonth.Visible = true;
        ddListYear.Visible = true;
        toPeriod.Visible = false;
    }
    protected void radioYear_CheckedChanged(object sender, EventArgs e)
    {
        ddListDay.Visible = false;
        ddListMonth.Visible = false;
        ddListYear.Visible = true;
        toPeriod.Visible = false;
    }
    protected void radioPeriod_CheckedChanged(object sender, EventArgs e)
    {
        ddListDay.Visible = true;
        ddListMonth.Visible = true;
        ddListYear.Visible = true;
        toPeriod.Visible = true;
    }

    /// <summary>
    /// Creates the chart table, with Description as text and Value1 as double, and passes it by ref
    /// to genTopSaleReportTable to be filled with one row per listed product plus an Others slice.
    /// It then shows or exports the HTML and, if asked, draws a pie chart from the same table.
    /// </summary>
    protected void createTopSaleReportTable(bool isExport, DataTable rsGroup, DataTable rsDept, DataTable rsProduct, DataTable rs, int lang, int page, string limit, string paramStart, string paramEnd, string shopName)
    {
        DataSet ds = new DataSet();
        DataTable dt = ds.Tables.Add("Data");
        dt.Columns.Add("Description");
        dt.Columns.Add("Value1", Type.GetType("System.Double"));

        string result = genTopSaleReportTable(isExport, rsGroup, rsDept, rsProduct, rs, ref dt, lang, page, limit, paramStart, paramEnd, shopName);
        
        // The generated HTML always contains at least the table tags, so the export link becomes
        // visible after every report.
        if (result != "")
        {
            LinkButton1.Visible = true;
        }
        if (!isExport)
        {
            showReport.InnerHtml = result;
        }
        else
        {
            // The export sends the same HTML as an .xls file whose name ends in a timestamp to the
            // second, formatted with the invariant culture.
            util.exportToExcel(result, "NewProductTopSale_" + DateTime.Now.ToString("ddMMyyyyHHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".xls");
        }

        if (chkShowGraph.Checked)
        {
            showGraph.Visible = true;
            DataView dataView = ds.Tables[0].DefaultView;

            PieChart Chart1 = new PieChart();
            // Slices are pulled apart by 3 by default, or by 10 as soon as any slice is below 1
            // percent, so a value of 0.45 gives the larger gap.
            Chart1.Explosion = 3;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (Convert.ToDecimal(dt.Rows[i]["Value1"]) < 1)
                {
                    Chart1.Explosion = 10;
                    break;
                }
            }
            Chart1.Fill.Color = Color.FromArgb(80, Color.SpringGreen);
            Chart1.Line.Color = Color.SteelBlue;
            Chart1.Line.Width = 1.0F;
            Chart1.ShowLegend = true;
            Chart1.DataLabels.Visible = true;
            Chart1.DataSource = dataView;
            Chart1.DataXValueField = "Description";
            Chart1.DataYValueField = "Value1";
            Chart1.DataBind();

            ChartControl1.Charts.Add(Chart1);

            // The chart title uses the same shop name and formatted range as the table heading.
            string graphName = "Top Product Sale Report of " + shopName + "(" + paramStart + "-" + paramEnd + ")";
            configGraphFormat(graphName);
            ChartControl1.RedrawChart();
        }
        else
        {
            showGraph.Visible = false;
        }
    }
    /// <summary>
    /// Builds the HTML table: two heading rows, a column header, up to limit ranked rows, then Sub
    /// Total, Other and Grand Total rows. Quantity and money use QtyFormat and CurrencyFormat from
    /// the first property row, and percentages use two decimals.
    /// </summary>
    public string genTopSaleReportTable(bool isPrint, DataTable rsGroup, DataTable rsDept, DataTable rsProduct, DataTable rs, ref DataTable dtGraph, int lang, int page, string limit, string showStart, string showEnd, string shopName)
    {
        string html = "";
        string noDT = "No data.";

        int maxloop = rs.Rows.Count;
        int pages = 0;
        int numrecord = 0;

        decimal amt = 0;
        decimal net = 0;
        decimal pct = 0;

        decimal sumAmt = 0;
        decimal sumNet = 0;
        decimal sumPct = 0;

        decimal otherAmt = 0;
        decimal otherNet = 0;
        decimal otherPct = 0;

        decimal grandAmt = 0, grandNet = 0, grandPct = 0;
        DataRow dr = null;
        DataTable rsConfig = getPropertyData();

        // A limit at or below the row count caps the listed rows, so 25 rows with limit 10 shows
        // 10. An empty or larger limit shows all rows. A non-numeric limit makes Convert.ToInt32
        // throw.
        if (limit != "" && (Convert.ToInt32(limit) <= rs.Rows.Count))
        {
            maxloop = Convert.ToInt32(limit);
        }
        // Grand totals cover all result rows, not only the listed ones, so the Other row holds
        // what falls beyond the limit. A blank Amount or NetPrice counts as 0. grandPct becomes
        // 100 once any row exists and stays 0 otherwise.
        for (int i = 0; i < rs.Rows.Count; i++)
        {
            grandAmt = grandAmt + (rs.Rows[i]["Amount"].ToString() != "" ? Convert.ToDecimal(rs.Rows[i]["Amount"]) : 0);
            grandNet = grandNet + (rs.Rows[i]["NetPrice"].ToString() != "" ? Convert.ToDecimal(rs.Rows[i]["NetPrice"]) : 0);
            grandPct = 100;
        }
        // pages is the row count divided by maxloop, rounded up: 25 rows at 10 per page gives 2,
        // plus 1 for the remainder, so 3.
        if (maxloop != 0)
        {
            pages = rs.Rows.Count / maxloop;
            if (rs.Rows.Count % maxloop != 0)
                pages += 1;
        }
        if (lang == 2)
        {
            noDT = "ไม่มีข้อมูล";
        }

        html = html + "<table>";
        if (lang == 2)
        {
            html = html + "<tr style='min-width:980px;height: 23px;'>";
            html = html + "<td colspan='6' align='center'>Top Product Sale Report of " + shopName + "(" + showStart + " - " + showEnd + ")" + "</td>";
            html = html + "</tr>";
            html = html + "<tr style='min-width:980px;height: 23px;'>";
            html = html + "<td colspan='6' align='right'>" + "วันที่สร้างรายงาน " + DateTime.Now.ToString("dd MMMM yyyy HH:mm:ss", System.Globalization.CultureInfo.CreateSpecificCulture("th-TH")) + "</td>";
            html = html + "</tr>";
            html = html + "<tr class='smallTdHeader' style='min-width: 800px; color: White; background-color: " + columnHeaderColor + ";font-weight: bold; height: 40px;'>";
            html = html + "<th align='center' style='min-width: 50px;'>" + "#" + "</th>";
            html = html + "<th align='center' style='min-width: 150px;'>" + "รหัสสินค้า" + "</th>";
            html = html + "<th align='center' style='min-width: 250px;'>" + "ชื่อสินค้า" + "</th>";
            html = html + "<th align='center' style='min-width: 60px;'>" + "จำนวน" + "</th>";
            html = html + "<th align='center' style='min-width: 100px;'>" + "ยอดรวม" + "</th>";
            // The percentage column header shows grandNet, the base that every row's share is
            // divided by.
            html = html + "<th align='center' style='min-width: 100px;'>" + "%(Base on " + grandNet.ToString(rsConfig.Rows[0]["CurrencyFormat"].ToString()) + ")" + "</th>";
            html = html + "</tr>";
        }
        else
        {
            html = html + "<tr style='min-width:980px;height: 23px;'>";
            html = html + "<td colspan='6' align='center'>Top Product Sale Report of " + shopName + "(" + showStart + " - " + showEnd + ")" + "</td>";
            html = html + "</tr>";
            html = html + "<tr style='min-width:980px;height: 23px;'>";
            html = html + "<td colspan='6' align='right'>" + "Report date : " + DateTime.Now.ToString("dd MMMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "</td>";
            html = html + "</tr>";
            html = html + "<tr class='smallTdHeader' style='min-width: 800px; color: White; background-color: " + columnHeaderColor + ";font-weight: bold; height: 40px;'>";
            html = html + "<th align='center' style='min-width: 50px;'>" + "#" + "</th>";
            html = html + "<th align='center' style='min-width: 150px;'>" + "Product Code" + "</th>";
            html = html + "<th align='center' style='min-width: 250px;'>" + "Product Name" + "</th>";
            html = html + "<th align='center' style='min-width: 60px;'>" + "QTY" + "</th>";
            html = html + "<th align='center' style='min-width: 100px;'>" + "Amount" + "</th>";
            html = html + "<th align='center' style='min-width: 100px;'>" + "%(Base on " + grandNet.ToString(rsConfig.Rows[0]["CurrencyFormat"].ToString()) + ")" + "</th>";
            html = html + "</tr>";
        }

        // With no result rows, a single "no data" row is written and all totals are skipped.
        if (rs.Rows.Count == 0)
        {
            html = html + "<tr style='min-width:980px;height: 23px;'>";
            html = html + "<td colspan='6' align='center'>" + noDT + "</td>";
            html = html + "</tr>";
        }
        else
        {
            for (int i = 0; i < maxloop; i++)
            {
                #region cal percent
                if (rs.Rows[i]["Amount"].ToString() != "")
                {
                    amt = Convert.ToDecimal(rs.Rows[i]["Amount"]);
                }
                else
                {
                    amt = 0;
                }
                if (rs.Rows[i]["NetPrice"].ToString() != "")
                {
                    net = Convert.ToDecimal(rs.Rows[i]["NetPrice"]);
                }
                else
                {
                    net = 0;
                }
                // Each row's share of grandNet, so a net of 250 out of 1000 is 25. When either
                // value is zero the share is 0, so no division by zero occurs.
                if ((net != 0) && (grandNet != 0))
                {
                    pct = (net / grandNet) * 100;
                }
                else
                {
                    pct = 0;
                }
                #endregion

                html = html + "<tr>";
                html = html + "<td align='center'>" + (i + 1) + "</td>";
                html = html + "<td align='left'>" + rs.Rows[i]["ProductCode"].ToString() + "</td>";
                html = html + "<td align='left'>" + rs.Rows[i]["ProductName"].ToString() + "</td>";
                html = html + "<td align='right'>" + amt.ToString(rsConfig.Rows[0]["QtyFormat"].ToString()) + "</td>";
                html = html + "<td align='right'>" + net.ToString(rsConfig.Rows[0]["CurrencyFormat"].ToString()) + "</td>";
                html = html + "<td align='right'>" + pct.ToString("#,##0.00") + "</td>";
                html = html + "</tr>";

                sumAmt = sumAmt + amt;
                sumNet = sumNet + net;
                sumPct = sumPct + pct;
                numrecord++;

                //-------- for graph -------
                dr = dtGraph.NewRow();
                dr["Description"] = rs.Rows[i]["ProductName"].ToString();
                // The chart value is the percentage rounded through its two-decimal text, so the
                // slice labels match the table.
                dr["Value1"] = Convert.ToDecimal(pct.ToString("#,##0.00"));
                dtGraph.Rows.Add(dr);
            }
            

            //---------- calculate total ---------
            html = html + "<tr style='min-width:980px;height: 23px; background-color: " + summaryColor + ";font-weight: bold;'>";
            if (lang == 2)
            {
                html = html + "<td align='right' colspan='3'>" + "รวม" + "</td>";
            }
            else
            {
                html = html + "<td align='right' colspan='3'>" + "Sub Total" + "</td>";
            }
            html = html + "<td align='right'>" + sumAmt.ToString(rsConfig.Rows[0]["QtyFormat"].ToString()) + "</td>";
            html = html + "<td align='right'>" + sumNet.ToString(rsConfig.Rows[0]["CurrencyFormat"].ToString()) + "</td>";
            html = html + "<td align='right'>" + sumPct.ToString("#,##0.00") + "</td>";
            html = html + "</tr>";

            // Other is the grand total minus the listed rows: grandNet 1000 with 850 listed leaves
            // 150, or 15 percent. When every row is listed, all three values are 0.
            otherAmt = grandAmt - sumAmt;
            otherNet = grandNet - sumNet;
            otherPct = grandPct - sumPct;

            // -------- get other value -------
            html = html + "<tr style='min-width:980px;height: 23px; background-color: " + summaryColor + ";font-weight: bold;'>";
            if (lang == 2)
            {
                html = html + "<td align='right' colspan='3'>" + "อื่นๆ" + "</td>";
            }
            else
            {
                html = html + "<td align='right' colspan='3'>" + "Other" + "</td>";
            }
            html = html + "<td align='right'>" + otherAmt.ToString(rsConfig.Rows[0]["QtyFormat"].ToString()) + "</td>";
            html = html + "<td align='right'>" + otherNet.ToString(rsConfig.Rows[0]["CurrencyFormat"].ToString()) + "</td>";
            html = html + "<td align='right'>" + otherPct.ToString("#,##0.00") + "</td>";
            html = html + "</tr>";

            //--------- drew graph -----------------
            if (otherPct > 0)
            {
                dr = dtGraph.NewRow();
                dr["Description"] = "Others";
                dr["Value1"] = Convert.ToDecimal(otherPct.ToString("#,##0.00"));
                dtGraph.Rows.Add(dr);
            }

            //--------- get total value ---------
            html = html + "<tr style='min-width:980px;height: 23px; background-color: " + summaryColor + ";font-weight: bold;'>";
            if (lang == 2)
            {
                html = html + "<td align='right' colspan='3'>" + "รวมทั้งสิ้น" + "</td>";
            }
            else
            {
                html = html + "<td align='right' colspan='3'>" + "Grand Total" + "</td>";
            }
            html = html + "<td align='right'>" + grandAmt.ToString(rsConfig.Rows[0]["QtyFormat"].ToString()) + "</td>";
            html = html + "<td align='right'>" + grandNet.ToString(rsConfig.Rows[0]["CurrencyFormat"].ToString()) + "</td>";
            html = html + "<td align='right'>" + grandPct.ToString("#,##0.00") + "</td>";
            html = html + "</tr>";
        }

        html = html + "</table>";
        return html;
    }
    protected void configGraphFormat(string graphName)
    {
        // Fixes the chart at 700 by 550 pixels, and the background end point uses the same size.
        int width = 700;
        int height = 550;
        ChartControl1.Background.Type = InteriorType.Solid;
        ChartControl1.Background.ForeColor = Color.SteelBlue;
        ChartControl1.Background.EndPoint = new System.Drawing.Point(width, height);

        ChartControl1.Legend.Position = LegendPosition.Top;

        ChartControl1.Width = Unit.Parse(width.ToString() + "px");
        ChartControl1.Height = Unit.Parse(height.ToString() + "px");

        ChartControl1.YAxisFont.ForeColor = Color.SteelBlue;
        ChartControl1.XAxisFont.ForeColor = Color.SteelBlue;

        ChartControl1.ChartTitle.Text = graphName;
        ChartControl1.ChartTitle.ForeColor = Color.White;

        ChartControl1.Border.Color = Color.SteelBlue;
    }
    /// <summary>
    /// Escapes the value with MySqlHelper.EscapeString and wraps it in single quotes, so 5 becomes
    /// '5'. It is used for shop IDs and for values selected in the checkbox lists.
    /// </summary>
    private string quoteValue(string value)
    {
        return "'" + MySqlHelper.EscapeString(value) + "'";
    }
    /// <summary>
    /// Returns the whole property table. Callers read the format strings from its first row, so the
    /// table must have at least one row.
    /// </summary>
    protected DataTable getPropertyData()
    {
        string sql = "SELECT * FROM property";
        DataTable rs = db.List(sql, conn);
        return rs;
    }
    protected DataTable getProductLevelData(string shopId)
    {
        // A shopId of -1 returns all undeleted shops. Any other ID is escaped and quoted.
        string sql = "SELECT * FROM productlevel WHERE deleted=0";
        DataTable rs = new DataTable();
        if (shopId != "-1")
        {
            sql += "\r\n AND ProductLevelID IN(" + quoteValue(shopId) + ")";
        }
        rs = db.List(sql, conn);
        return rs;
    }
    protected DataTable getProductGroupData(string groupId)
    {
        // groupId goes into IN(...) unchanged, so it must already be a comma list, quoted or not.
        // The exact value -1 skips the filter. getProductDeptData and getProductData below follow
        // the same rule for their IDs.
        string sql = "SELECT * FROM productgroup WHERE deleted=0";
        DataTable rs = new DataTable();
        if (groupId != "-1")
        {
            sql += "\r\n AND ProductGroupID IN(" + groupId + ")";
        }
        rs = db.List(sql, conn);
        return rs;
    }
    protected DataTable getProductDeptData(string deptId)
    {
        string sql = "SELECT * FROM productdept WHERE deleted = 0";
        DataTable rs = new DataTable();
        if (deptId != "-1")
        {
            sql += "\r\n AND ProductDeptID IN(" + deptId + ")";
        }
        rs = db.List(sql, conn);
        return rs;
    }
    protected DataTable getProductDeptDataFromGroup(string groupId)
    {
        // Unlike getProductDeptData, the no-filter marker here is an empty string rather than -1.
        string sql = "SELECT * FROM productdept WHERE deleted = 0";
        DataTable rs = new DataTable();
        if (groupId != "")
        {
            sql += "\r\n AND ProductGroupID IN(" + groupId + ")";
        }
        rs = db.List(sql, conn);
        return rs;
    }
    protected DataTable getProductData(string productId)
    {
        string sql = "SELECT * FROM products WHERE deleted = 0";
        DataTable rs = new DataTable();
        if (productId != "-1")
        {
            sql += "\r\n AND ProductID IN(" + productId + ")";
        }
        rs = db.List(sql, conn);
        return rs;
    }
    protected DataTable getProductDataFromDept(string deptId)
    {
        // Products are filtered by department. An empty deptId returns all undeleted products.
        string sql = "SELECT * FROM products WHERE deleted = 0";
        DataTable rs = new DataTable();
        if (deptId != "")
        {
            sql += "\r\n AND ProductDeptID IN(" + deptId + ")";
        }
        rs = db.List(sql, conn);
        return rs;
    }
    protected DataTable getProductDataFromGroup(string groupId)
    {
        // Products reach their groups through the department join. An empty groupId returns all
        // undeleted products that have a department.
        string sql = "SELECT *";
        sql += "\r\n FROM products AS p";
        sql += "\r\n JOIN productdept AS pd ON(p.ProductDeptID=pd.ProductDeptID)";
        sql += "\r\n WHERE p.deleted=0";
        DataTable rs = new DataTable();
        if (groupId != "")
        {
            sql += "\r\n AND pd.ProductGroupID IN(" + groupId + ")";
        }
        rs = db.List(sql, conn);
        return rs;
    }

    /// <summary>
    /// Totals completed sales per product from two sources joined by UNION: order detail lines, and
    /// order comment lines whose comment ID is a product. Both are filtered by date, shop and the
    /// product IDs in rsProduct, then sorted by orderBy. An empty rsProduct returns an empty table
    /// without running a query.
    /// </summary>
    protected DataTable getTopSaleReport(string startDate, string endDate, string shopId, DataTable rsProduct, string orderBy)
    {
        string sql = "";
        string productId = "";
        int count = 0;
        DataTable rs = new DataTable();
        if (rsProduct.Rows.Count == 0)
            return rs;
        sql = "SELECT * FROM";
        sql += "\r\n (";
        sql += "\r\n SELECT pd.ProductGroupID,p.ProductDeptID,p.ProductID,p.ProductCode,p.ProductName,pp.ProductPrice,SUM(od.Amount) AS Amount,SUM(odd.SalePrice) AS TotalPrice,(SUM(odd.TotalRetailPrice-odd.SalePrice)) AS DiscountPrice,SUM(odd.TotalRetailPrice) AS NetPrice";
        sql += "\r\n FROM ordertransaction AS ot";
        // Lines whose ProductSetType is in the excluded list are left out. Discount rows are
        // matched on order line and product, so each line pairs with its own discount record, and
        // NetPrice sums TotalRetailPrice from those records.
        sql += "\r\n JOIN orderdetail AS od ON(ot.TransactionID=od.TransactionID AND ot.ComputerID=od.ComputerID AND od.ProductSetType NOT IN(-1,-3,14,16))";
        sql += "\r\n JOIN orderdiscountdetail AS odd ON(od.OrderDetailID=odd.OrderDetailID AND od.TransactionID=odd.TransactionID AND od.ComputerID=odd.ComputerID AND od.ProductID=odd.FoodID)";
        sql += "\r\n LEFT JOIN products AS p ON(od.ProductID=p.ProductID)";
        sql += "\r\n LEFT JOIN productprice AS pp ON(od.ProductID=pp.ProductID)";
        sql += "\r\n JOIN productdept AS pd ON(p.ProductDeptID=pd.ProductDeptID)";
        sql += "\r\n WHERE 1=1";
        // Only undeleted transactions with a receipt number above 0 and status 2 are counted.
        sql += "\r\n AND ot.Deleted = 0";
        sql += "\r\n AND ot.ReceiptID > 0";
        sql += "\r\n AND ot.TransactionStatusID = 2";
        if (startDate != "")
        {
            // Dates are compared as the yyyy-MM-dd strings built by btnClick, with both ends
            // inclusive.
            sql = sql + "\r\n AND ot.SaleDate >= '" + startDate + "'";
        }
        if (endDate != "")
        {
            sql = sql + "\r\n AND ot.SaleDate <= '" + endDate + "'";
        }
        if (shopId != "-1")
        {
            sql = sql + "\r\n AND ot.ShopID = " + quoteValue(shopId);
        }
        // The rsProduct IDs are joined unquoted into IN(...).
        if (rsProduct.Rows.Count > 0)
        {
            for (int j = 0; j < rsProduct.Rows.Count; j++)
            {
                count += 1;
                if (count != 1)
                    productId += ",";
                productId += rsProduct.Rows[j]["ProductID"].ToString();
            }
            sql = sql + "\r\n AND p.ProductID IN(" + productId + ")";
        }
        // Grouping by product columns gives one row per product in this half, with the summed
        // quantity and prices.
        sql += "\r\n GROUP BY pd.ProductGroupID,p.ProductDeptID,p.ProductID,p.ProductCode,p.ProductName";
        // UNION drops rows identical in every column. A product with differing rows in both halves
        // stays as two rows and is ranked as two entries.
        sql += "\r\n UNION";
        // The comment half counts a line with Amount 0 as quantity 1, so three comment lines with
        // amounts 0, 2 and 0 sum to 4.
        sql += "\r\n SELECT pd.ProductGroupID,p.ProductDeptID,p.ProductID,p.ProductCode,p.ProductName,pp.ProductPrice,SUM(CASE WHEN ocd.Amount=0 THEN 1 ELSE ocd.Amount END) AS Amount,SUM(odd.SalePrice) AS TotalPrice,(SUM(odd.TotalRetailPrice-odd.SalePrice)) AS DiscountPrice,SUM(odd.TotalRetailPrice) AS NetPrice";
        sql += "\r\n FROM ordertransaction AS ot";
        sql += "\r\n LEFT JOIN ordercommentdetail AS ocd ON(ot.TransactionID=ocd.TransactionID AND ot.ComputerID=ocd.ComputerID)";
        sql += "\r\n LEFT JOIN orderdiscountdetail AS odd ON(ocd.OrderDetailID=odd.OrderDetailID AND ocd.TransactionID=odd.TransactionID AND ocd.ComputerID=odd.ComputerID AND ocd.CommentID=odd.FoodID)";
        sql += "\r\n LEFT JOIN products AS p ON(ocd.CommentID=p.ProductID)";
        sql += "\r\n LEFT JOIN productprice AS pp ON(ocd.CommentID=pp.ProductID)";
        sql += "\r\n LEFT JOIN productdept AS pd ON(p.ProductDeptID=pd.ProductDeptID)";
        sql += "\r\n WHERE 1=1";
        sql += "\r\n AND ot.Deleted = 0";
        sql += "\r\n AND ot.ReceiptID > 0";
        sql += "\r\n AND ot.TransactionStatusID = 2";
        if (startDate != "")
        {
            sql = sql + "\r\n AND ot.SaleDate >= '" + startDate + "'";
        }
        if (endDate != "")
        {
            sql = sql + "\r\n AND ot.SaleDate <= '" + endDate + "'";
        }
        if (shopId != "-1")
        {
            sql = sql + "\r\n AND ot.ShopID = " + quoteValue(shopId);
        }
        // count and productId are not reset, so this loop appends the same IDs again after the
        // first list. Each ID then appears twice in the IN list, which matches the same rows.
        if (rsProduct.Rows.Count > 0)
        {
            for (int j = 0; j < rsProduct.Rows.Count; j++)
            {
                count += 1;
                if (count != 1)
                    productId += ",";
                productId += rsProduct.Rows[j]["ProductID"].ToString();
            }
            sql = sql + "\r\n AND p.ProductID IN(" + productId + ")";
        }
        sql += "\r\n GROUP BY pd.ProductGroupID,p.ProductDeptID,p.ProductID,p.ProductCode,p.ProductName";
        sql += "\r\n ) AS temp";
        // Codes 0 and 2 sort by NetPrice, and 1 and 3 by Amount. Any other code adds no ORDER BY,
        // leaving the row order to the database.
        if (orderBy == "0")
        {
            sql += "\r\n ORDER BY temp.NetPrice DESC";
        }
        else if (orderBy == "1")
        {
            sql += "\r\n ORDER BY temp.Amount DESC";
        }
        else if (orderBy == "2")
        {
            sql += "\r\n ORDER BY temp.NetPrice ASC";
        }
        else if (orderBy == "3")
        {
            sql += "\r\n ORDER BY temp.Amount ASC";
        }
        rs = db.List(sql, conn);
        return rs;
    }
}
