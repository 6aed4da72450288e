<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="AddNewReading.aspx.cs" Inherits="WarfarinOnWeb.AddNewReading" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Add new reading</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
