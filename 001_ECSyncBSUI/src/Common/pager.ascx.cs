/*
 * Renders a paging bar and handles a jump-to-page button. The bar holds an info line plus first,
 * previous, numbered, next and last links. On first load a host page sets Params, BaseURL,
 * RowCount, PageCount and then CurrentPage. ASP.NET raises the page's Load before its child
 * controls' Load, so those values are in place when this control's Page_Load calls GetPagerHtml.
 * Each link is BaseURL, then the "page=" parameter from GetPage, then the URL-encoded Params.
 * BaseURL, PageCount and Params are also copied into hidden fields. That lets goo_Click rebuild
 * its redirect on a postback, where the properties may not be set again.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Raldalin.Infrastructure.Utilities;

namespace ECSyncBS.UI.Common
{
    public partial class pager : System.Web.UI.UserControl
    {

        /// <summary>
        /// Raw base URL as assigned; the BaseURL getter resolves it each time it is read.
        /// </summary>
        private string _baseURL;
        /// <summary>
        /// When false, the first, previous, next and last links are all left out; only the info
        /// text and page numbers remain.
        /// </summary>
        private bool _isShowFirst = true;
        /// <summary>
        /// CurrentPage's setter clamps against this value, so PageCount must be assigned before
        /// CurrentPage.
        /// </summary>
        private int _pageCount;
        /// <summary>
        /// 记录数
        /// </summary>
        public int _rowCount;
        /// <summary>
        /// Zero until set; the CurrentPage getter turns any value below 1 into 1.
        /// </summary>
        private int _currentPage;

        /// <summary>
        /// Extra query string in "&amp;key=value" form, repeated on every link after its values are
        /// URL-encoded.
        /// </summary>
        public string Params;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.IsPostBack) return;
            GetPagerHtml();
        }
        /// <summary>
        /// 是否显示首页和尾页
        /// </summary>
        public bool isShowFirst
        {
            set
            {
                _isShowFirst = value;
            }
            get
            {
                return _isShowFirst;
            }
        }
        /// <summary>
        /// 请求的URL路径
        /// </summary>
        public string BaseURL
        {
            set
            {
                // Copied to a hidden field so goo_Click can read it back on postback.
                hidBaseURL.Value = value;
                _baseURL = value;
            }
            get
            {
                return WebHelper.ResolveURL(_baseURL);
            }
        }
        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            set
            {
                // Copied to a hidden field, where goo_Click reads it to cap the typed page number.
                hidpagecount.Value = value.ToString();
                _pageCount = value;
            }
            get
            {
                return _pageCount;
            }
        }
        /// <summary>
        /// 总记录数
        /// </summary>
        public int RowCount
        {
            set
            {
                _rowCount = value;
            }
            get
            {
                return _rowCount;
            }
        }
        /// <summary>
        /// 当前页，不能小于1
        /// </summary>
        public int CurrentPage
        {
            get
            {
                if (!(_currentPage > 0))
                {
                    _currentPage = 1;
                }
                return _currentPage;
            }
            set
            {
                // The clamp tests the page requested in the query string, not the assigned value.
                // With 3 pages and ?page=5, the current page becomes 3 whatever number was
                // assigned.
                if (ConvertHelper.ToInt32(Request.QueryString["page"]) >= _pageCount)
                {
                    _currentPage = _pageCount;
                }
                else
                {
                    _currentPage = value;
                }
            }
        }
        /// <summary>
        /// Each non-empty "&amp;"-separated segment is split on "=" and rebuilt with its value
        /// URL-encoded, so "&amp;o=A 1&amp;n=" becomes "&amp;o=A+1&amp;n=".
        /// </summary>
        public string GetUrlEncode(string _params)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (_params == null || _params.Length == 0)
            {
                // With no params passed, this falls back to the copy that GetPagerHtml saved,
                // which is what survives a postback.
                _params = hidParams.Value;
            }
            foreach (string s in _params.Split('&'))
            {
                if (s.Length > 0)
                {
                    sb.Append("&" + s.Split('=')[0] + "=" + Server.UrlEncode(s.Split('=')[1]));
                }
            }
            return sb.ToString();
        }
        protected string GetPagerHtml()
        {
            // With no rows the bar is an empty string, so a host that binds nothing shows no
            // pager.
            if (_rowCount <= 0)
            {
                //总数小于一条记录隐藏分页
                return string.Empty; ;
            }
            else
            {
                // Saves Params for later postbacks, where GetUrlEncode reads it back.
                hidParams.Value = Params;

                StringHelper ht = new StringHelper();

                ht.Append(CreateInfo());

                ht.Append(CreateFirstPage());

                ht.Append(CreateUpPage()); //上一页

                ht.Append(CreateNumberPager());  //中间编号


                ht.Append(CreateNextPage());   //下一页

                ht.Append(CreateEndPage());    //尾页

                return ht.ToString();
            }
        }
        /// <summary>
        /// 创建信息
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateInfo()
        {
            string version = WebConfigHelper.GetVersion();
            StringHelper html = new StringHelper();
            html.Append("<span class='pageInfo'>第<span class='text'>{0}</span>/", CurrentPage);
            html.Append("<span class='text'>{0}</span>页 ", PageCount);
            html.Append("共<span class='text'>{0}</span>条</span>", RowCount);
            return html.ToString();
        }

        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateFirstPage()
        {
            StringHelper sb = new StringHelper();
            if (CurrentPage <= 1)
            {
                return string.Empty;
            }
            // Any "{0}" in BaseURL is replaced by the target page number here, and likewise in the
            // other link builders.
            string URL = string.Format(BaseURL, 1);
            if (isShowFirst)
                sb.AppendNewLine("<a href='{0}' onclick=\"Ecshop.Tool.LoadMask.show();\">首页</a>", URL + GetPage() + "1" + GetUrlEncode(Params));
            return sb.ToString();

        }
        /// <summary>
        /// 上一页
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateUpPage()
        {
            StringHelper sb = new StringHelper();
            if (CurrentPage <= 1)
            {
                //当为第一页时,没有上一页
                return string.Empty;
            }
            int n;
            // The previous link points one below the current page, or one below the last page when
            // the current page is beyond it. For example, page 4 of 10 links to page 3.
            if (CurrentPage > PageCount)
            {
                n = PageCount - 1;
            }
            else
            {
                n = CurrentPage - 1;
            }
            string URL = string.Format(BaseURL + GetPage() + n + GetUrlEncode(Params), n);
            if (isShowFirst)
                sb.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\">上一页</a>", URL);
            return sb.ToString();
        }
        /// <summary>
        /// 显示的页码
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateNumberPager()
        {
            StringHelper sb = new StringHelper();
            // i is a zero-based index, so the page number shown is i + 1; links cover the range
            // [beginPath, endPath).
            int beginPath = 0;
            int endPath = 0;
            if (PageCount < 5)
            {
                beginPath = 0;
                endPath = PageCount;
            }
            else
            {
                // Fewer than five pages: all pages are shown. Pages 1 to 4 show the first five. A
                // page more than three before the last shows four before it and three after. Any
                // other page shows the last five. With 10 pages: page 3 shows 1–5, page 6 shows
                // 3–9, page 8 shows 6–10.
                if (CurrentPage - 5 < 0)  //前
                {
                    beginPath = 0;
                    endPath = 5;
                }
                else if (CurrentPage + 3 < PageCount)
                {
                    beginPath = CurrentPage - 4;
                    endPath = CurrentPage + 3;
                }
                else
                {
                    beginPath = PageCount - 5;
                    endPath = PageCount;
                }
            }
            for (int i = beginPath; i < endPath; i++)
            {
                string URL = BaseURL + GetPage() + ConvertHelper.ToInt32(i + 1) + GetUrlEncode(Params);
                // The current page's link carries the 'current' class.
                if (i == CurrentPage - 1)
                {
                    sb.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\" class='current'>{1}</a>", URL, i + 1);
                }
                else
                {
                    sb.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\">{1}</a>", URL, i + 1);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取页码
        /// </summary>
        /// <returns></returns>
        private string GetPage()
        {
            string _page = "page=";
            // BaseURL may already carry a query string, as with "?result=success". In that case
            // the page number is joined with "&page=", otherwise with "?page=".
            if (BaseURL.IndexOf('?') > -1)
            {
                _page = "&" + _page;
            }
            else
            {
                _page = "?" + _page;
            }
            return _page;
        }

        /// <summary>
        /// 下一页
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateNextPage()
        {
            StringHelper sb = new StringHelper();
            // On or past the last page there is no next link; otherwise it points one page ahead.
            if (CurrentPage >= PageCount)
            {
                return string.Empty;
            }
            int n;
            if (CurrentPage == 0)
            {
                n = 2;
            }
            else
            {
                n = CurrentPage + 1;
            }

            string URL = string.Format(BaseURL + GetPage() + n + GetUrlEncode(Params), n);
            if (isShowFirst)
                sb.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\">下一页</a>", URL);
            return sb.ToString();
        }
        /// <summary>
        /// 尾页
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateEndPage()
        {
            StringHelper sb = new StringHelper();
            // The last-page link is hidden once the current page reaches the page count.
            if (CurrentPage >= PageCount)
            {
                return string.Empty;
            }
            string URL = string.Format(BaseURL + GetPage() + PageCount + GetUrlEncode(Params), PageCount);
            if (isShowFirst)
                sb.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\">尾页</a>", URL);
            return sb.ToString();
        }
        protected void goo_Click(object sender, EventArgs e)
        {
            String pagestr = numtext.Text;
            // Input that is not a whole number, is negative or is empty becomes 0.
            if (!ValidationHelper.IsInt(pagestr) || ConvertHelper.ToInt32(pagestr) < 0 || ValidationHelper.IsNullOrEmpty(pagestr) || pagestr == "")
            {
                pagestr = "0";
            }

            // Entries above the stored page count are capped to it; with 7 pages, an entry of 12
            // becomes "7".
            pagestr = int.Parse(pagestr) > ConvertHelper.ToInt32(hidpagecount.Value == "" ? "0" : hidpagecount.Value) ?
                hidpagecount.Value.ToString() : pagestr;

            // The private field is not kept across postbacks, so the base URL comes back from the
            // hidden field. If that field is empty, the current page's app-relative path is used
            // instead.
            _baseURL = hidBaseURL.Value == "" ? Request.AppRelativeCurrentExecutionFilePath : hidBaseURL.Value;
            Response.Redirect(BaseURL + GetPage() + pagestr + GetUrlEncode(Params));
        }
    }
}
