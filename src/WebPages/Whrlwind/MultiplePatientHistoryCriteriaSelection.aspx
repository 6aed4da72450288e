<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="MultiplePatientHistoryCriteriaSelection.aspx.cs" Inherits="WarfarinOnWeb.MultiplePatientHistoryCriteriaSelection" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Multiple patient history criteria</title>
</head>
<body>
    <h1><asp:Label ID="lblTitle" runat="server" Text="Multiple patient history criteria selection" /></h1>
</body>
</html>
