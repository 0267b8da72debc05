/*
 * Reads a named child of an XmlNode as a bool, int or string, and returns the caller's default
 * only when FindNode finds no such child. A child that exists but holds text that does not convert
 * is not replaced by the default: whatever BooleanValue or IntValue does with that text reaches
 * the caller.
 */
namespace lorvoFen.xml
{
    /// <summary>
    /// 子ノードの値を既定値つきで読み出すユーティリティ
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// 指定名の子ノードの値をboolで返す。子ノードがなければ既定値を返す。
        /// </summary>
        public static bool GetNodeBoolean(XmlNode node, string name, bool defaultValue)
        {
            XmlNode child = node.FindNode(name);
            // The default applies only to a missing child, so with a default of true, an existing
            // child whose value is false still yields false.
            return (child == null) ? defaultValue : child.BooleanValue;
        }

        /// <summary>
        /// 指定名の子ノードの値をintで返す。子ノードがなければ既定値を返す。
        /// </summary>
        public static int GetNodeInt(XmlNode node, string name, int defaultValue)
        {
            XmlNode child = node.FindNode(name);
            return (child == null) ? defaultValue : child.IntValue;
        }

        /// <summary>
        /// 指定名の子ノードのテキストを返す。子ノードがなければ既定値を返す。
        /// </summary>
        public static string GetNodeString(XmlNode node, string name, string defaultValue)
        {
            XmlNode child = node.FindNode(name);
            // An existing child with empty text returns that text, not the default.
            return (child == null) ? defaultValue : child.Text;
        }
    }
}
