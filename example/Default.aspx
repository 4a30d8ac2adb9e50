<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
    // Binds three grids and asks GridHelper to pin their header rows: two grids share the class
    // "orders", the third has the class "stock" with other settings.
    protected void Page_Load(object sender, EventArgs e)
    {
        gridOrders1.DataSource = MakeRows("Order", 40);
        gridOrders2.DataSource = MakeRows("Order", 40);
        gridStock.DataSource = MakeRows("Item", 40);
        DataBind();

        List<HeaderFreezeParameters> objList = new List<HeaderFreezeParameters>();
        objList.Add(new HeaderFreezeParameters { GridCss_Class = "orders", HeaderRowOnSight_CssClass = "orders-header",
            HeaderRowOutOfSight_CssClass = "pinned", FreezingPosition = 0, ShowTableFreezingIcon = true });
        objList.Add(new HeaderFreezeParameters { GridCss_Class = "stock", HeaderRowOnSight_CssClass = "stock-header",
            HeaderRowOutOfSight_CssClass = "", FreezingPosition = 40, ShowTableFreezingIcon = false });
        GridHelper.FreezeTableHeader(objList);
    }

    private DataTable MakeRows(string objName, int objCount)
    {
        DataTable objTable = new DataTable();
        objTable.Columns.Add("Number", typeof(int));
        objTable.Columns.Add("Name");
        objTable.Columns.Add("Quantity", typeof(int));
        for (int i = 1; i <= objCount; i++)
        {
            objTable.Rows.Add(i, objName + " " + i, i * 7 % 50);
        }
        return objTable;
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>GridHelper example</title>
    <script type="text/javascript" src="jquery.min.js"></script>
    <style>
        body { min-width: 1300px; }
        table { width: 60%; border-collapse: collapse; margin: 20px 0; background: white; }
        th, td { border: 1px solid #999; padding: 4px; }
        .orders-header, .stock-header { background: #ddd; }
        .pinned { background: #ffd; }
    </style>
</head>
<body>
    <form runat="server">
        <asp:ScriptManager runat="server" />
        <h1>GridHelper example</h1>
        <asp:GridView ID="gridOrders1" runat="server" CssClass="orders" HeaderStyle-CssClass="orders-header" />
        <asp:GridView ID="gridOrders2" runat="server" CssClass="orders" HeaderStyle-CssClass="orders-header" />
        <asp:GridView ID="gridStock" runat="server" CssClass="stock" HeaderStyle-CssClass="stock-header" />
    </form>
</body>
</html>
