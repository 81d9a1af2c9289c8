<%@ Page Language="C#" Inherits="ECSyncBS.UI.Product.SelectProductClass" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>选择商品类别</title>
    <script src="/js/jquery.min.js"></script>
    <script src="/js/ecshop.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <table><tr id="item_cats" runat="server" valign="top"></tr></table>
    <input type="button" value="确定" onclick="Ecshop.SelectClass.OK('<%=fn %>')" />
    </form>
</body>
</html>
