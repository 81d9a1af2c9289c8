<%@ Page Language="C#" Inherits="ECSyncBS.UI.Product.PriceTrackPage" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3><%=currentTitle %></h3>
    <p>商品编号：<asp:TextBox ID="kpno" runat="server" /> <asp:Button ID="search" runat="server" Text="搜索" OnClick="sear_Click" /></p>
    <table border="1"><tr><th>商品编号</th><th>客户编号</th><th>价格</th><th>单位</th></tr>
    <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <tr><td><%# Eval("ProductNo") %></td><td><%# Eval("BUserCode") %></td><td><%# Eval("SalePrice") %></td><td><%# Eval("UnitName") %></td></tr>
    </ItemTemplate></asp:Repeater>
    </table>
    <uc:pager ID="autopage1" runat="server" />
</asp:Content>
