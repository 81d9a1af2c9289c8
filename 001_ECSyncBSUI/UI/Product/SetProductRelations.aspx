<%@ Page Language="C#" Inherits="ECSyncBS.UI.Product.SetProductRelations" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>商品对应关系</h3>
    <table><tr><td valign="top">
    <p>进销存商品：<asp:HiddenField ID="proclass" runat="server" /><a href="#" onclick="return Ecshop.Tool.Dialog('SelectProductClass.aspx?fn=setProClass')">选择类别</a><span id="proclassname"></span>
        编号：<asp:TextBox ID="kpno" runat="server" /> 名称：<asp:TextBox ID="keyname" runat="server" />
        <asp:Button ID="search" runat="server" Text="搜索" OnClick="sear_Click" /></p>
    <table border="1"><tr><th>商品编号</th><th>商品名称</th></tr>
    <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <tr><td><%# Eval("ProductNo") %></td><td><%# Eval("ProductName") %></td></tr>
    </ItemTemplate></asp:Repeater>
    </table>
    <uc:pager ID="autopage1" runat="server" />
    </td><td valign="top">
    <p>网店商品：<asp:DropDownList ID="selectshops" runat="server" AppendDataBoundItems="true"><asp:ListItem Value="-1" Text="选择网店" /></asp:DropDownList>
        编号：<asp:TextBox ID="webpno" runat="server" /> 名称：<asp:TextBox ID="webpname" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="搜索" OnClick="searweb_Click" />
        <asp:Button ID="Button2" runat="server" Text="更新网店商品编号" OnClick="updatewebpno_Click"
            OnClientClick="$('input[name=selectid]').each(function () { this.value = $(this).attr('gid') + '^' + $(this).closest('tr').find('.pno').val() + '^'; });" /></p>
    <table border="1"><tr><th></th><th>网店商品编号（改为进销存商品编号）</th><th>网店商品名称</th><th>规格</th></tr>
    <asp:Repeater ID="Repeater2" runat="server"><ItemTemplate>
    <tr><td><input type="checkbox" name="selectid" gid="<%# Eval("GoodsID") %>" /></td><td><input type="text" class="pno" value="<%# Eval("ProductNo") %>" /></td>
        <td><%# Eval("ProductName") %></td><td><%# Eval("Props") %></td></tr>
    </ItemTemplate></asp:Repeater>
    </table>
    <uc:webpager ID="autopage2" runat="server" />
    </td></tr></table>
</asp:Content>
