<%@ Page Language="C#" Inherits="ECSyncBS.UI.Shop.ClearData" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>清空数据</h3>
    <p><asp:Button ID="btn" runat="server" Text="清空商品" OnClick="btn_Click" OnClientClick="return confirm('确定清空商品？')" /></p>
    <p><asp:Button ID="Button10" runat="server" Text="清空设置了对应关系的商品" OnClick="Button10_Click" OnClientClick="return confirm('确定清空设置了对应关系的商品？')" /></p>
    <p><asp:Button ID="Button9" runat="server" Text="清空商品价格" OnClick="Button9_Click" OnClientClick="return confirm('确定清空商品价格？')" /></p>
    <p><asp:Button ID="Button1" runat="server" Text="清空库存" OnClick="Button1_Click" OnClientClick="return confirm('确定清空库存？')" /></p>
    <p><asp:Button ID="Button5" runat="server" Text="清空仓库" OnClick="Button5_Click" OnClientClick="return confirm('确定清空仓库？')" /></p>
    <p><asp:Button ID="Button2" runat="server" Text="清空会员" OnClick="Button2_Click" OnClientClick="return confirm('确定清空会员？')" /></p>
    <p><asp:Button ID="Button3" runat="server" Text="清空客户" OnClick="Button3_Click" OnClientClick="return confirm('确定清空客户？')" /></p>
    <p><asp:Button ID="Button4" runat="server" Text="清空供应商" OnClick="Button4_Click" OnClientClick="return confirm('确定清空供应商？')" /></p>
    <p><asp:Button ID="Button6" runat="server" Text="清空经手人" OnClick="Button6_Click" OnClientClick="return confirm('确定清空经手人？')" /></p>
    <p><asp:Button ID="Button7" runat="server" Text="清空促销价格" OnClick="Button7_Click" OnClientClick="return confirm('确定清空促销价格？')" /></p>
    <p><asp:Button ID="Button8" runat="server" Text="清空价格跟踪" OnClick="Button8_Click" OnClientClick="return confirm('确定清空价格跟踪？')" /></p>
</asp:Content>
