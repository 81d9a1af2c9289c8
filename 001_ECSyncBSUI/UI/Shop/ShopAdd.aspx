<%@ Page Language="C#" Inherits="ECSyncBS.UI.Shop.ShopAdd" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>添加网店</h3>
    <p>授权key：<asp:TextBox ID="appkey" runat="server" /> 授权密钥：<asp:TextBox ID="appsecret" runat="server" /></p>
    <p>客户：<asp:TextBox ID="btypeid" runat="server" ReadOnly="true" /><input type="hidden" id="hidbtypid" runat="server" /> <a href="#" onclick="return Ecshop.Tool.Dialog('../Common/selectbtypeid.aspx')">选择</a></p>
    <p>经手人：<asp:TextBox ID="etypeid" runat="server" ReadOnly="true" /><input type="hidden" id="hidetypeid" runat="server" /> <a href="#" onclick="return Ecshop.Tool.Dialog('../Common/selectetypeid.aspx')">选择</a></p>
    <p>仓库：<asp:TextBox ID="ktypeid" runat="server" ReadOnly="true" /><input type="hidden" id="hidktypeid" runat="server" /> <a href="#" onclick="return Ecshop.Tool.Dialog('../Common/selectktypeid.aspx')">选择</a></p>
    <% if (iserp == "1") { %>
    <p>部门：<asp:TextBox ID="dtypeid" runat="server" ReadOnly="true" /><input type="hidden" id="hiddtypeid" runat="server" /> <a href="#" onclick="return Ecshop.Tool.Dialog('../Common/selectdtypeid.aspx')">选择</a></p>
    <p>分支机构：<asp:TextBox ID="stypeid" runat="server" ReadOnly="true" /><input type="hidden" id="hidstypeid" runat="server" /> <a href="#" onclick="return Ecshop.Tool.Dialog('../Common/selectstypeid.aspx')">选择</a></p>
    <% } %>
    <p>订单备注：<asp:CheckBox ID="orderno" runat="server" Text="订单号" /> <asp:CheckBox ID="shouhuoren" runat="server" Text="收货人" /> <asp:CheckBox ID="shouhuorenaddress" runat="server" Text="收货地址" /> <asp:CheckBox ID="shouhuorenmobile" runat="server" Text="手机" /> <asp:CheckBox ID="shouhuorentel" runat="server" Text="电话" /> <asp:CheckBox ID="whichshop" runat="server" Text="网店" /> <asp:CheckBox ID="peisong" runat="server" Text="配送方式" /> <asp:CheckBox ID="wuliufee" runat="server" Text="物流费" /> <asp:CheckBox ID="yundanhao" runat="server" Text="运单号" /> <asp:CheckBox ID="jingshouren" runat="server" Text="经手人" /> <asp:CheckBox ID="payname" runat="server" Text="支付方式" /></p>
    <p>下载单据类型：<asp:DropDownList ID="softordertype" runat="server"><asp:ListItem Value="1" Text="开单" /><asp:ListItem Value="2" Text="订货" /></asp:DropDownList>
        税率：<asp:TextBox ID="importordertax" runat="server" Text="0" /></p>
    <p>订单：<asp:CheckBox ID="downloadorder" runat="server" Text="下载订单" /> <asp:CheckBox ID="downorderstatus1" runat="server" Text="下载已发货订单" /> <asp:CheckBox ID="downorderstatus2" runat="server" Text="下载已取消订单" /> <asp:CheckBox ID="downorderstatus3" runat="server" Text="下载未付款订单" /> <asp:CheckBox ID="rewriteorder" runat="server" Text="允许重新导入已同步订单" /> <asp:CheckBox ID="downloadtuihuodan" runat="server" Text="下载退货单" /> <asp:CheckBox ID="rebacktuihuodan" runat="server" Text="回传退货单" /> <asp:CheckBox ID="downyushoukuandan" runat="server" Text="下载预收款单" /></p>
    <p>商品：<asp:CheckBox ID="uploadproduct" runat="server" Text="上传商品" /><asp:HiddenField ID="hidproductClassids" runat="server" />
        <a href="#" onclick="return Ecshop.Tool.Dialog('../Product/ProductClassTree.aspx?inputid=<%=hidproductClassids.ClientID %>')">选择类别</a>
        <asp:CheckBox ID="syncprice" runat="server" Text="同步价格" /></p>
    <p>库存：<asp:CheckBox ID="uploadstock" runat="server" Text="上传库存" /><asp:HiddenField ID="hidStockBranchIds" runat="server" />
        <a href="#" onclick="return Ecshop.Tool.Dialog('../Product/ProductStock.aspx?inputid=<%=hidStockBranchIds.ClientID %>')">选择仓库</a>
        <asp:CheckBox ID="syncstocksmount" runat="server" Text="同步库存量" /> <asp:CheckBox ID="synccuxiaoprice" runat="server" Text="同步促销价" /> <asp:CheckBox ID="syncpricetrack" runat="server" Text="同步价格跟踪" /></p>
    <p>往来单位：<asp:CheckBox ID="uploaduser" runat="server" Text="上传会员" /> <asp:CheckBox ID="uploadcustomer" runat="server" Text="上传客户" /> <asp:CheckBox ID="uploadsupply" runat="server" Text="上传供应商" /> <asp:CheckBox ID="uploademployee" runat="server" Text="上传职员" /></p>
    <p><asp:ImageButton ID="btn1" runat="server" AlternateText="保存" OnClick="btn_Click" /></p>
</asp:Content>
