<%@ Page Language="C#" Inherits="ECSyncBS.UI.Product.ShowUpLoadProducts" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>已上传商品</h3>
    <p><asp:HiddenField ID="proclass" runat="server" /><a href="#" onclick="return Ecshop.Tool.Dialog('SelectProductClass.aspx?fn=setProClass')">选择类别</a><span id="proclassname"></span> 商品编号：<asp:TextBox ID="kpno" runat="server" /> 商品名称：<asp:TextBox ID="keyname" runat="server" /> <asp:Button ID="search" runat="server" Text="搜索" OnClick="sear_Click" /> <asp:Button ID="btn_Delete" runat="server" Text="删除选中记录" OnClick="btn_Delete_Click" /></p>
    <table border="1"><tr><th><input type="checkbox" onclick="$('input[name=selectid]').prop('checked', this.checked)" /></th><th>商品编号</th><th>商品名称</th><th>价格</th></tr>
    <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <tr><td><input type="checkbox" name="selectid" value="<%# Eval("ProductID") %>" /></td><td><%# Eval("ProductNo") %></td><td><%# Eval("ProductName") %></td><td><%# Eval("Price") %></td></tr>
    </ItemTemplate></asp:Repeater>
    </table>
    <uc:pager ID="autopage1" runat="server" />
</asp:Content>
