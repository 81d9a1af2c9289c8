/*
 * User control that builds an HTML pager bar from a summary, first and previous links, a sliding
 * window of numbered links, and next and last links. It also offers a postback box for jumping to
 * a typed page. The host sets RowCount, PageCount, CurrentPage, BaseURL and Params; GetPagerHtml
 * concatenates the pieces, each link being BaseURL plus "?wpage=N" plus the re-encoded Params.
 * PageCount and Params are mirrored into hidden fields because goo_Click runs on a postback, where
 * those hidden values are what remain.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Raldalin.Infrastructure.Utilities;

namespace ECSyncBS.UI.Common
{
    public class webpager : System.Web.UI.UserControl
    {
        protected TextBox numtext;
        protected HiddenField hidpagecount;
        protected HiddenField hidParams;
        protected Button goo;

        #region 页面属性
   
        /// <summary>
        /// When false, the first, previous, next and last links are all omitted; the summary and
        /// numbered links still render.
        /// </summary>
        private bool _isShowFirst=true;
        /// <summary>
        /// 是否显示首页、尾页等
        /// </summary>
        public bool isShowFirst
        {
            get
            {
                return _isShowFirst;
            }
            set
            {
                _isShowFirst = value;
            }
        }
        private string _baseURL;
        /// <summary>
        /// 基本URL，主要是用于对不同参数访问的不同URL，使用string.Format 用{0}表示分页地方,不设置使用默认。
        /// </summary>
        public string BaseURL
        {
            get
            {

                // The first, previous, next and last builders pass this through string.Format with
                // a page number as {0}; a URL without a placeholder is unchanged and only the
                // appended "?wpage=" picks the page.
                return WebHelper.ResolveURL(_baseURL);
            }
            set
            {
                _baseURL = value;
            }
        }

        private int _pageCount;
        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
            set
            {
                // Copied into hidpagecount so goo_Click can clamp a typed page on postback.
                hidpagecount.Value = value.ToString();
                _pageCount = value;
            }
        }

        public int _rowCount;
        /// <summary>
        /// 总记录数
        /// </summary>
        public int RowCount
        {
            get
            {
                return _rowCount;
            }
            set
            {
                _rowCount = value;
            }
        }

        private int _currentPage;
        /// <summary>
        /// 当前页
        /// </summary>
        public int CurrentPage
        {
            get
            {
                // Zero or negative is reported as 1 and stored back.
                if (_currentPage <= 0)
                {
                    _currentPage = 1;
                }
                return _currentPage;
            }
            set
            {
                // Compares the wpage query value, not the assigned value, with _pageCount, so
                // PageCount must be set first. Example: PageCount 8 with wpage=10 yields 8
                // whatever is assigned; wpage=3 keeps the assigned value.
                if (ConvertHelper.ToInt32(Request.QueryString["wpage"]) >= _pageCount)
                    _currentPage = _pageCount;
                else
                    _currentPage = value;
            }
        }

        #region 参数部分
        /// <summary>
        /// Extra query text such as "&amp;o=123" added to every link; GetPagerHtml copies it to
        /// hidParams so it outlasts the request.
        /// </summary>
        public string Params;

        /// <summary>
        /// Rebuilds the query tail, URL-encoding each value and prefixing each pair with '&amp;';
        /// empty input falls back to hidParams. Example: "&amp;o=a b" splits into "" and "o=a b",
        /// the empty piece is skipped, giving "&amp;o=a+b". A non-empty piece without '=' makes the
        /// [1] index throw.
        /// </summary>
        public string GetUrlEncode(string _params) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (_params == null || _params.Length == 0)
            {
                _params = hidParams.Value;
            }
            foreach (string str in _params.Split('&')) {
                if (str.Length != 0)
                {
                    sb.Append("&" + str.Split('=')[0] + "=" + Server.UrlEncode(str.Split('=')[1]));
                }
            }
            return sb.ToString();
        }
        #endregion
        #endregion


        #region 页面载入
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
                return;

            // The host page's Load has already run, so Params is set; the returned HTML is
            // discarded, and the call serves to store Params in hidParams.
            GetPagerHtml();
        }
        #endregion

        #region 创建分页
      
        /// <summary>
        /// 获取分页栏
        /// </summary>
        /// <returns>分页栏HTML字符</returns>
        protected string GetPagerHtml()
        {
            // No rows gives no bar, and hidParams is then left unwritten.
            if (_rowCount <= 0)
            {
                return string.Empty;
            }

            hidParams.Value = Params;


            //分页格式：总行数 ，总页数，第首页，尾页,上一页,下一页
            StringHelper strHelper = new StringHelper();
            strHelper.Append(CreateInfo());
            strHelper.Append(CreateFirstPage());
            strHelper.Append(CreateUpPage());
            strHelper.Append(CreateNumberPager());
            strHelper.Append(CreateNextPage());
            strHelper.Append(CreateEndPage());

            return strHelper.ToString();
        }
        protected virtual string CreateInfo()
        {
            StringHelper strHelp = new StringHelper();
            strHelp.Append("<span class='pageInfo'>第<span class='text'>{0}</span>/", CurrentPage);
            strHelp.Append("<span class='text'>{0}</span>页", PageCount);
            strHelp.Append("共<span class='text'>{0}</span>条</span>", RowCount);
            return strHelp.ToString();
        }
        protected virtual string CreateFirstPage()
        {
            StringHelper strHelp = new StringHelper();
            if (CurrentPage <= 1)
            {
                return string.Empty;
            }
            string url = string.Format(BaseURL, 1);

            if (isShowFirst)
                strHelp.AppendNewLine("<a href='{0}' onclick=\"Ecshop.Tool.LoadMask.show();\">首页</a>", url + "?wpage=1" + GetUrlEncode(Params));
            return strHelp.ToString();
        }
        protected virtual string CreateUpPage()
        {
            StringHelper strHelp = new StringHelper();
            if (CurrentPage <= 1)
            {
                return string.Empty;
            }
            int up;
            // Past the end, previous points to the page before the last; otherwise to CurrentPage
            // - 1. Example: PageCount 6 and CurrentPage 9 give up = 5.
            if (CurrentPage > PageCount)
            {
                up = PageCount - 1;

            }
            else
            {
                up = CurrentPage - 1;

            }
            string url = string.Format(BaseURL + "?wpage=" + up + GetUrlEncode(Params), up);
            if (isShowFirst)
                strHelp.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\">上一页</a>", url);

            return strHelp.ToString();
        }
        protected virtual string CreateNumberPager()
        {
            StringHelper strHelp = new StringHelper();
            int startPoint = 0;
            int endPoint = 0;
            // Picks a zero-based range [startPoint, endPoint) of at most seven links: all pages
            // when fewer than 5, pages 1–5 while CurrentPage is below 5, the last five within 3 of
            // the end, otherwise three either side. With PageCount 20: CurrentPage 10 shows 7–13,
            // 18 shows 16–20, 3 shows 1–5.
            if (PageCount < 5)
            {
                startPoint = 0;
                endPoint = PageCount;
            }
            else
            {
                if (CurrentPage - 5 < 0)
                {
                    startPoint = 0;
                    endPoint = 5;
                }
                else
                {
                    if (CurrentPage + 3 >= PageCount)
                    {
                        startPoint = PageCount - 5;
                        endPoint = PageCount;
                    }
                    else
                    {
                        startPoint = CurrentPage - 4;
                        endPoint = CurrentPage + 3;
                    }
                }
            }
            for (int i = startPoint; i < endPoint; i++)
            {
                string url = BaseURL + "?wpage=" + ConvertHelper.ToInt32(i + 1) + GetUrlEncode(Params);
                // i is zero-based, so the current page is the one where i equals CurrentPage - 1.
                if (i == (CurrentPage - 1))
                {

                    strHelp.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\" class='current'>{1}</a>", url, i + 1);
                }
                else
                {
                    strHelp.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\">{1}</a>", url, i + 1);
                }
            }
            return strHelp.ToString();
        }

        protected virtual string CreateNextPage()
        {
            StringHelper strHelp = new StringHelper();

            // No next or last link on or past the final page.
            if (CurrentPage >= PageCount)
            {
                return string.Empty;
            }
            int next;
            if (CurrentPage == 0)
            {
                next = 2;
            }
            else
            {
                next = CurrentPage + 1;
            }
            string url = string.Format(BaseURL + "?wpage=" + next + GetUrlEncode(Params), next);
            if (isShowFirst)
                strHelp.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\">下一页</a>", url);

            return strHelp.ToString();
        }
        protected virtual string CreateEndPage()
        {
            StringHelper strHelp = new StringHelper();

            if (CurrentPage >= PageCount)
            {
                return string.Empty;
            }
            string url = string.Format(BaseURL + "?wpage=" + PageCount + GetUrlEncode(Params), PageCount);

            if (isShowFirst)
                strHelp.AppendNewLine("<a href='{0}'  onclick=\"Ecshop.Tool.LoadMask.show();\">尾页</a>", url);

            return strHelp.ToString();
        }
        #endregion

        protected void goo_Click(object sender, EventArgs e)
        {
            string pages = numtext.Text;
            // Non-numeric, negative or empty input becomes page 0.
            if (!ValidationHelper.IsInt(pages) || ConvertHelper.ToInt32(pages) < 0 || ValidationHelper.IsNullOrEmpty(pages) || pages=="")
            {
                pages = "0";
            }
            // A number above the stored page count is replaced by it, so 50 with hidpagecount "12"
            // redirects with wpage=12; an empty hidpagecount is compared as 0.
            pages = int.Parse(pages) > ConvertHelper.ToInt32(hidpagecount.Value == "" ? "0" : hidpagecount.Value) ? hidpagecount.Value.ToString() : pages;
            // If the host has not set Params on this postback, GetUrlEncode falls back to the
            // hidParams copy.
            Response.Redirect(Request.AppRelativeCurrentExecutionFilePath + "?wpage=" + pages+ GetUrlEncode(Params));
        }
    }
}
