<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DoseList.aspx.cs" Inherits="WarfarinOnWeb.DoseList" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Dose list</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="lblTitle" runat="server" /></h1>
        <asp:GridView ID="GridView1" runat="server" DataSourceID="ObjectDataSource1" />
        <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="WarfarinOnWeb.Code.DataAccess.DataAccessHome" SelectMethod="GetDoseList">
            <SelectParameters>
                <asp:QueryStringParameter Name="patientID" QueryStringField="PatientID" Type="Int32" />
            </SelectParameters>
        </asp:ObjectDataSource>
        <asp:RadioButtonList ID="rdbtnModelSelection" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rdbtnModelSelection_SelectedIndexChanged">
            <asp:ListItem Value="ModelList.aspx" Selected="True">View this patient's models</asp:ListItem>
            <asp:ListItem Value="AttributeSelection.aspx">Create a new model</asp:ListItem>
        </asp:RadioButtonList>
        <asp:Label ID="lblMOdelQuestion" runat="server" Text="Build the model from this patient only, or from every patient?" Visible="false" />
        <asp:RadioButtonList ID="rdbtnModelType" runat="server" Visible="false">
            <asp:ListItem Value="single">This patient</asp:ListItem>
            <asp:ListItem Value="multiple">Every patient</asp:ListItem>
        </asp:RadioButtonList>
        <asp:Button ID="btnNext" runat="server" Text="Next" OnClick="btnNext_Click" />
    </form>
</body>
</html>
