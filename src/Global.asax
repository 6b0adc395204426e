<%-- Stand-in for the back office's sign-in, which is not part of this code: each new session gets
     the staff role and language that the sign-in would set, from appSettings in Web.config. --%>
<%@ Application Language="C#" %>
<script runat="server">
    void Session_Start(object sender, EventArgs e)
    {
        Session["StaffRole"] = System.Configuration.ConfigurationManager.AppSettings["StaffRole"];
        Session["LangID"] = System.Configuration.ConfigurationManager.AppSettings["LangID"];
    }
</script>
