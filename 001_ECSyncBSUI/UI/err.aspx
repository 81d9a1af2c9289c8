<%@ Page Language="C#" Inherits="ECSyncBS.UI.err" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>出错了</title></head>
<body>
    <form id="form1" runat="server">
    <p>页面出错了，请稍后再试。<a href="/UI/index.aspx">返回首页</a></p>
    </form>
</body>
</html>
