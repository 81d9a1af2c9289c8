<%@ Page Language="C#" Inherits="ECSyncBS.UI.Product.SetProductSpec" MasterPageFile="~/UI/Common/main.master" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>商品规格对应</h3>
    <table><tr><td valign="top">
    <p>进销存商品：<asp:HiddenField ID="proclass" runat="server" /><a href="#" onclick="return Ecshop.Tool.Dialog('SelectProductClass.aspx?fn=setProClass')">选择类别</a><span id="proclassname"></span>
        编号：<input id="erpno" /> 名称：<input id="erpname" /> <input type="button" value="搜索" onclick="spec.erp(1)" /></p>
    <div id="erplist"></div>
    </td><td valign="top">
    <p>网店商品：编号：<input id="shopno" /> 名称：<input id="shopname" /> <input type="button" value="搜索" onclick="spec.shop(1)" /></p>
    <div id="shoplist"></div>
    <p>商品类型：<select id="ptype"></select> <input type="button" value="上传规格对应" onclick="spec.upload()" /></p>
    <div id="goods"></div>
    </td></tr></table>
    <script>
    // 规格对应：选网店商品，给它的每个规格货品填进销存商品ID（点左边的商品编号填入当前框），再上传
    var spec = {
        post: function (data, fn) { $.post(Ecshop.handler, data, function (s) { fn(eval('(' + s + ')')); }); },
        pages: function (r, fn) {
            var h = ' 共' + r.RowCount + '条 ';
            for (var i = 1; i <= r.PageCount; i++) h += '<a href="javascript:' + fn + '(' + i + ')">' + i + '</a> ';
            return h;
        },
        erp: function (p) {
            spec.post({ type: 'geterpproducts', currentpage: p, productno: $('#erpno').val(), productname: $('#erpname').val(), proclass: $('input[id$=proclass]').val() }, function (r) {
                var h = '<table border="1">';
                $.each(r[0].Products, function (i, x) { h += '<tr><td><a href="javascript:spec.pick(\'' + x.ProductID + '\')">' + x.ProductNo + '</a></td><td>' + x.ProductName + '</td></tr>'; });
                $('#erplist').html(h + '</table>' + spec.pages(r[0], 'spec.erp'));
            });
        },
        shop: function (p) {
            spec.post({ type: 'getshopproducts', currentpage: p, productno: $('#shopno').val(), productname: $('#shopname').val() }, function (r) {
                spec.products = r[0].Products;
                var h = '<table border="1">';
                $.each(spec.products, function (i, x) { h += '<tr><td><label><input type="radio" name="shopproduct" onclick="spec.show(' + i + ')" />' + x.ProductNo + '</label></td><td>' + x.ProductName + '</td></tr>'; });
                $('#shoplist').html(h + '</table>' + spec.pages(r[0], 'spec.shop'));
            });
        },
        show: function (i) { spec.product = spec.products[i]; $('#ptype').val(spec.product.TypeId); spec.goods(spec.product.GoodsList); },
        goods: function (list) {
            spec.list = list;
            var h = '<table border="1"><tr><th>规格</th><th>网店货号</th><th>进销存商品ID</th></tr>';
            $.each(list, function (i, g) { h += '<tr><td>' + g.Props + '</td><td>' + g.ProductNo + '</td><td><input class="ptypeid" value="' + g.PTypeId + '" onfocus="spec.row = this" /></td></tr>'; });
            $('#goods').html(h + '</table>');
        },
        pick: function (id) { if (spec.row) spec.row.value = id; },
        upload: function () {
            if (!spec.product) { alert('请选择网店商品'); return; }
            var goods = [];
            $('#goods .ptypeid').each(function (i) {
                var g = spec.list[i];
                goods.push({ GoodsId: g.GoodsId, PTypeId: this.value, ProductNo: g.ProductNo, ProductName: g.ProductName, Props: g.Props });
            });
            var data = { ProductId: spec.product.ProductId, TypeId: $('#ptype').val() || spec.product.TypeId, GoodsList: goods };
            $.post(Ecshop.handler, { type: 'loadproductspecs', productspecs: JSON.stringify(data) }, function (s) { alert(s); });
        }
    };
    spec.post({ type: 'getshopproducttype' }, function (r) {
        $.each(r, function (i, t) { $('#ptype').append($('<option></option>').val(t.id).text(t.name)); });
    });
    // 换商品类型时按类型重新取该商品的规格货品
    $('#ptype').change(function () {
        if (spec.product) spec.post({ type: 'getspecsgoods', pid: spec.product.ProductId, tid: this.value }, function (r) { spec.goods(r.GoodsList); });
    });
    spec.erp(1);
    </script>
</asp:Content>
