<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<script runat="server">
    // Test page: an empty list, handed over twice, still emits the shared script once.
    protected void Page_Load(object sender, EventArgs e)
    {
        GridHelper.FreezeTableHeader(new List<HeaderFreezeParameters>());
        GridHelper.FreezeTableHeader(new List<HeaderFreezeParameters>());
    }
</script>
<html><body><form runat="server"><asp:ScriptManager runat="server" /></form></body></html>
