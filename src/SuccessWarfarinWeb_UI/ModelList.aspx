<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Model list</title>
</head>
<body>
    <h1>Models of the patient</h1>
    <form id="form1" runat="server">
    <asp:GridView ID="GridView1" runat="server" DataSourceID="ObjectDataSource1" />
    <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="WarfarinOnWeb.Code.DataAccess.DataAccessHome" SelectMethod="GetModelList">
        <SelectParameters>
            <asp:QueryStringParameter Name="patientID" QueryStringField="PatientID" Type="Int32" />
        </SelectParameters>
    </asp:ObjectDataSource>
    </form>
</body>
</html>
