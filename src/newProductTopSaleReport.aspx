<%@ Page Language="C#" AutoEventWireup="true" CodeFile="newProductTopSaleReport.aspx.cs" Inherits="Reports_newProductTopSaleReport" EnableEventValidation="false" %>
<%@ Register Assembly="WebChart" Namespace="WebChart" TagPrefix="Web" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Product Top Sale</title>
    <script type="text/javascript">
        // Ticks or clears every box of a list, then posts back the event that Page_Load handles.
        function checkAll(listId, checked, eventName) {
            var boxes = document.getElementById(listId).getElementsByTagName('input');
            for (var i = 0; i < boxes.length; i++)
                boxes[i].checked = checked;
            __doPostBack(eventName, '');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <h2><asp:Label ID="Label1" runat="server" /></h2>
        <asp:Label ID="lbError" runat="server" ForeColor="Red" />
        <table>
            <tr>
                <td><asp:Label ID="Label2" runat="server" /></td>
                <td>
                    <asp:RadioButton ID="radioMonth" runat="server" GroupName="PeriodType" AutoPostBack="true" OnCheckedChanged="radioMonth_CheckedChanged" />
                    <asp:RadioButton ID="radioYear" runat="server" GroupName="PeriodType" AutoPostBack="true" OnCheckedChanged="radioYear_CheckedChanged" />
                    <asp:RadioButton ID="radioPeriod" runat="server" GroupName="PeriodType" AutoPostBack="true" OnCheckedChanged="radioPeriod_CheckedChanged" />
                </td>
            </tr>
            <tr>
                <td></td>
                <td>
                    <asp:DropDownList ID="ddListDay" runat="server" />
                    <asp:DropDownList ID="ddListMonth" runat="server" />
                    <asp:DropDownList ID="ddListYear" runat="server" />
                    <span id="toPeriod" runat="server"> -
                        <asp:DropDownList ID="ddListDayTo" runat="server" />
                        <asp:DropDownList ID="ddListMonthTo" runat="server" />
                        <asp:DropDownList ID="ddListYearTo" runat="server" />
                    </span>
                </td>
            </tr>
            <tr>
                <td><asp:Label ID="Label3" runat="server" /></td>
                <td><asp:DropDownList ID="ddListShop" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddListShop_SelectedIndexChanged" /></td>
            </tr>
        </table>
        <table>
            <tr valign="top">
                <td>
                    <asp:Label ID="Label4" runat="server" /><br />
                    <a href="javascript:checkAll('<%= chkListGroup.ClientID %>', true, 'ListAllProductDept')">Select All</a> |
                    <a href="javascript:checkAll('<%= chkListGroup.ClientID %>', false, 'ClearAllProductDept')">Clear All</a>
                    <asp:CheckBoxList ID="chkListGroup" runat="server" AutoPostBack="true" OnSelectedIndexChanged="chkListGroup_SelectedIndexChanged" />
                </td>
                <td>
                    <asp:Label ID="Label5" runat="server" /><br />
                    <a href="javascript:checkAll('<%= chkListCategory.ClientID %>', true, 'ListAllProduct')">Select All</a> |
                    <a href="javascript:checkAll('<%= chkListCategory.ClientID %>', false, 'ClearAllProduct')">Clear All</a>
                    <asp:CheckBoxList ID="chkListCategory" runat="server" AutoPostBack="true" OnSelectedIndexChanged="chkListCategory_SelectedIndexChanged" />
                </td>
                <td>
                    <asp:Label ID="Label6" runat="server" />
                    <asp:CheckBoxList ID="chkListProduct" runat="server" />
                </td>
            </tr>
        </table>
        <p>
            <asp:Label ID="Label7" runat="server" />
            <asp:DropDownList ID="ddListOrderType" runat="server" />
            <asp:TextBox ID="txtLimit" runat="server" Text="10" Width="50px" />
            <asp:CheckBox ID="chkShowGraph" runat="server" />
            <asp:Button ID="btnReport" runat="server" OnClick="btnReport_Click" />
            <asp:LinkButton ID="LinkButton1" runat="server" OnClick="LinkButton1_Click">Export to Excel</asp:LinkButton>
        </p>
        <div id="showReport" runat="server"></div>
        <asp:Panel ID="showGraph" runat="server" Visible="false">
            <Web:ChartControl ID="ChartControl1" runat="server" />
        </asp:Panel>
    </form>
</body>
</html>
