<%@ Page Language="C#" Inherits="ECSyncBS.UI.Common.selectbtypeid" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>选择客户</title>
</head>
<body>
    <form id="form1" runat="server">
    <input type="hidden" id="hidparentid" runat="server" />
    <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
        <label><input type="radio" name="selectid" value="<%# Eval("BtypeID") %>^<%# Eval("Soncount") %>^<%# Eval("ParID") %>^<%# Eval("BFullName") %>" />
        <%# Eval("BUserCode") %> <%# Eval("BFullName") %><%# Eval("Soncount").ToString() == "0" ? "" : " [+]" %></label><br />
    </ItemTemplate></asp:Repeater>
    <asp:Button ID="selectok" runat="server" Text="确定" OnClick="selectok_Click" />
    <asp:Button ID="goback" runat="server" Text="返回上级" OnClick="goback_Click" />
    </form>
</body>
</html>
