<%@ Page Language="C#" Inherits="ECSyncBS._Default" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>全程通 登录</title>
    <script src="/js/jquery.min.js"></script>
    <script src="/js/ecshop.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <p>用户名：<asp:TextBox ID="UserName" runat="server" /></p>
    <p>密码：<asp:TextBox ID="Password" runat="server" TextMode="Password" /></p>
    <p><asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" /></p>
    </form>
</body>
</html>
