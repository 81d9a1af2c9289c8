<%@ Page Language="C#" Inherits="ECSyncBS.UI.Product.HaveSetProductSpecManage" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>已设置规格的商品</h3>
    <p>商品编号：<asp:TextBox ID="kpno" runat="server" /> 商品名称：<asp:TextBox ID="keyname" runat="server" /> <asp:Button ID="search" runat="server" Text="搜索" OnClick="sear_Click" /> <asp:Button ID="btn_Cancel" runat="server" Text="取消规格对应" OnClick="btn_Cancel_Click" /></p>
    <table border="1"><tr><th><input type="checkbox" onclick="$('input[name=selectid]').prop('checked', this.checked)" /></th><th>商品编号</th><th>商品名称</th><th>网店商品编号</th><th>网店商品名称</th><th>规格</th></tr>
    <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <tr><td><input type="checkbox" name="selectid" value="<%# Eval("PtypeID") %>" /></td><td><%# Eval("ProductNo") %></td><td><%# Eval("ProductName") %></td><td><%# Eval("ShopProductNo") %></td><td><%# Eval("ShopProductName") %></td><td><%# Eval("ProductSpec") %></td></tr>
    </ItemTemplate></asp:Repeater>
    </table>
    <uc:pager ID="autopage1" runat="server" />
</asp:Content>
