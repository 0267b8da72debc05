using System;

namespace lorvoFen.xml
{
    /// <summary>
    /// XmlNodeの値を指定の型として読めなかったことを表す例外
    /// </summary>
    public class XmlInvalidTypeException : Exception
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="node">値を読めなかったノード</param>
        /// <param name="type">読もうとした型</param>
        public XmlInvalidTypeException(XmlNode node, Type type)
            : base("Node \"" + node.Name + "\" value \"" + node.Text + "\" is not " + type.Name + ".")
        {
        }
    }
}
