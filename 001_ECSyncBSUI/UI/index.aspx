<%@ Page Language="C#" Inherits="ECSyncBS.UI.index" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>全程通</title>
    <script src="/js/jquery.min.js"></script>
    <script src="/js/ecshop.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <div><%=tipstr %> <asp:LinkButton ID="logout" runat="server" OnClick="logout_Click">退出</asp:LinkButton></div>
    <table><tr><td valign="top">
<!-- #include file="Common/menu.inc" -->
        <% if (!isFZErp) { %><a href="<%=url %>Order/ckd.aspx">出库单</a><br /><% } %>
        <% if (isBalanceMoney) { %><a href="<%=url %>User/UserBalanceMoney.aspx?comment=2&isSuccess=2">会员余额</a><br /><% } %>
    </td><td valign="top"><p>欢迎使用全程通，请从左边菜单选择功能。</p></td></tr></table>
    </form>
</body>
</html>
