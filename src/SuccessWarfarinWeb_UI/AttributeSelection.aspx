<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Attribute selection</title>
</head>
<body>
    <h1>Attributes for the model</h1>
    <h2>With a function over an interval</h2>
    <asp:GridView ID="GridView1" runat="server" DataSourceID="ObjectDataSource1" />
    <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="WarfarinOnWeb.Code.DataAccess.DataAccessHome" SelectMethod="GetAttributeColumns">
        <SelectParameters>
            <asp:Parameter Name="applyFunction" DefaultValue="yes" />
            <asp:QueryStringParameter Name="usedByModelType" QueryStringField="ModelType" />
        </SelectParameters>
    </asp:ObjectDataSource>
    <h2>As they are</h2>
    <asp:GridView ID="GridView2" runat="server" DataSourceID="ObjectDataSource2" />
    <asp:ObjectDataSource ID="ObjectDataSource2" runat="server" TypeName="WarfarinOnWeb.Code.DataAccess.DataAccessHome" SelectMethod="GetAttributeColumns">
        <SelectParameters>
            <asp:Parameter Name="applyFunction" DefaultValue="no" />
            <asp:QueryStringParameter Name="usedByModelType" QueryStringField="ModelType" />
        </SelectParameters>
    </asp:ObjectDataSource>
</body>
</html>
