<%@ Page Language="C#" Inherits="ECSyncBS.UI.Shop.ShopManager" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>网店设置</h3>
    <p><asp:Button ID="add" runat="server" Text="添加网店" OnClick="add_Click" /></p>
    <table border="1"><tr><th>网店名称</th><th>网店地址</th><th>授权key</th><th></th></tr>
    <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <tr><td><%# Eval("shopname") %></td><td><%# Eval("shopurl") %></td><td><%# Eval("appkey") %></td>
        <td><a href="#" onclick="if (confirm('确定删除网店连接？')) $.post(Ecshop.handler, { type: 'delshops', appkey: '<%# Eval("appkey") %>' }, function () { location.reload(); }); return false;">删除</a></td></tr>
    </ItemTemplate></asp:Repeater>
    </table>
</asp:Content>
