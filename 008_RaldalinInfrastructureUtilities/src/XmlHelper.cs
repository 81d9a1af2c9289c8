using System.Xml;
using System.Xml.Linq;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// XML 工具
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// 解析 XML 文本，不是合法 XML 时返回 false 且 document 为 null
        /// </summary>
        public static bool TryParse(string xml, out XDocument document)
        {
            document = null;
            if (string.IsNullOrEmpty(xml)) return false;
            try
            {
                document = XDocument.Parse(xml);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
