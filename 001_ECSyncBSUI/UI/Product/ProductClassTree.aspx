<%@ Page Language="C#" Inherits="ECSyncBS.UI.Product.ProductClassTree" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>选择商品类别</title>
    <script src="/js/jquery.min.js"></script>
    <script src="/js/ecshop.js"></script>
</head>
<body>
    <form id="form1" runat="server">
    <div id="tree"></div>
    <input type="button" value="确定" onclick="Ecshop.Tree.OK('setselectproductids', '<%=parent_inputId %>')" />
    </form>
    <script>Ecshop.Tree.load('getallproductclass');</script>
</body>
</html>
