// 页面公用脚本：提示、加载遮罩、弹出框、类别选择、类别树
var Ecshop = { Tool: {}, handler: '/UI/Product/productclass.ashx' };

// 错误提示：Ecshop.Tool.Hint.Error({info:'...'})
Ecshop.Tool.Hint = {
    Error: function (o) {
        $('<div class="hint-error" style="color:red;border:1px solid red;padding:4px"></div>').text(o.info).prependTo('body');
    }
};

// 翻页时的加载遮罩
Ecshop.Tool.LoadMask = {
    show: function () {
        $('<div style="position:fixed;top:0;left:0;right:0;bottom:0;background:#fff;opacity:.6">加载中...</div>').appendTo('body');
    }
};

// 弹出框：页面在 iframe 里打开，子页面用 window.parent.topDialog.close() 关闭
Ecshop.Tool.Dialog = function (url, width, height) {
    var d = $('<div style="position:fixed;top:40px;left:40px;background:#fff;border:1px solid #888;padding:4px">'
        + '<a href="javascript:;">关闭</a><br /><iframe frameborder="0"></iframe></div>').appendTo('body');
    d.find('iframe').attr({ src: url, width: width || 640, height: height || 420 });
    d.find('a').click(function () { d.remove(); });
    window.topDialog = { close: function () { d.remove(); } };
    return false;
};

// 商品类别逐级选择（SelectProductClass.aspx 及 productclass.ashx 返回的下级类别）
Ecshop.SelectClass = {
    id: '',
    SelectProductClass: function (li, isparent) { Ecshop.SelectClass.pick(li, isparent, 'getchildclass'); },
    SearchProductClass: function (input) {
        var key = input.val();
        input.closest('ul').find('li.option').each(function () { $(this).toggle($(this).text().indexOf(key) >= 0); });
    },
    pick: function (li, isparent, type) {
        li.siblings().css('font-weight', '');
        li.css('font-weight', 'bold');
        var td = li.closest('td');
        td.nextAll().remove();
        Ecshop.SelectClass.id = li.attr('cat_id');
        Ecshop.SelectClass.name = li.text();
        if (isparent) {
            $.post(Ecshop.handler, { type: type, cid: li.attr('cat_id') }, function (html) { td.after(html); });
        }
    },
    // 确定：调用父页面的 fn(类别ID, 类别名称) 并关闭弹出框
    OK: function (fn) {
        if (fn && parent[fn]) parent[fn](Ecshop.SelectClass.id, Ecshop.SelectClass.name);
        parent.topDialog.close();
    }
};
Ecshop.StockBranch = {
    SelectStock: function (el, isparent) {
        if (el.is('input')) Ecshop.SelectClass.SearchProductClass(el);
        else Ecshop.SelectClass.pick(el, isparent, 'getchildstock');
    }
};

// 列表页面的类别条件：选中的类别写入 proclass 隐藏框
function setProClass(id, name) {
    $('input[id$=proclass]').val(id);
    $('#proclassname').text(name || '');
}

// 类别树（ProductClassTree.aspx、ProductStock.aspx）：勾选结果写回父页面的 inputid 控件
Ecshop.Tree = {
    load: function (type) {
        $.post(Ecshop.handler, { type: type }, function (s) {
            $('#tree').html(Ecshop.Tree.html(eval(s)));
        });
    },
    html: function (nodes) {
        var h = '<ul>';
        $.each(nodes || [], function (i, n) {
            h += '<li><label><input type="checkbox" value="' + n.id + '"' + (n.checked ? ' checked="checked"' : '') + ' />'
                + $('<span></span>').text(n.name).html() + '</label>' + (n.children ? Ecshop.Tree.html(n.children) : '') + '</li>';
        });
        return h + '</ul>';
    },
    OK: function (setType, inputId) {
        var ids = '';
        $('#tree input:checked').each(function () { if (this.value != '-1') ids += this.value + ','; });
        parent.document.getElementById(inputId).value = ids;
        $.post(Ecshop.handler, { type: setType, ids: ids }, function () { parent.topDialog.close(); });
    }
};
