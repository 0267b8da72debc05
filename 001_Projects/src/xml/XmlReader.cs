/*
 * Builds a tree of XmlNode objects from XML taken from an embedded resource, a file, a stream or a
 * string. Every source ends in the same loop, which skips ahead to the first element and hands it
 * to LoadNode. LoadNode copies the element's name and attributes, then reads on, recursing into
 * child elements and returning at the element's end tag. Only the root element's subtree is read,
 * and null comes back when the input holds no element.
 */
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using lorvoFen.log;

namespace lorvoFen.xml
{
    /// <summary>
    /// XMLFileを読み込んでXmlNodeを作成するクラス
    /// </summary>
    public class XmlReader
    {
        /// <summary>
        /// Defaults to the logger named NullLogger; assign another to see a DEBUG line for each
        /// loaded element.
        /// </summary>
        public ILogger Logger{get; set;}

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XmlReader()
        {
            this.Logger = LoggerFactory.CreateLogger(LoggerName.NullLogger);
        }

        /// <summary>
        /// EmbededリソースからXmlNodeを読み込む
        /// </summary>
        /// <param name="resourceName">リソース名</param>
        /// <returns>XmlNode</returns>
        public XmlNode LoadFromResource(string resourceName)
        {
            // Looks the resource up by manifest name in the assembly that contains this class.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                return this.LoadFromStream(stream);
            }
        }

        /// <summary>
        /// Fileを読み込んでXmlNodeを作成する
        /// </summary>
        /// <param name="path">Xmlファイル名</param>
        /// <returns>XmlNode</returns>
        public XmlNode LoadFromFile(string path)
        {
            // FileMode.Open requires the file to exist; the using block closes the file after the
            // tree is built.
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                return this.LoadFromStream(fileStream);
            }
        }

        /// <summary>
        /// 指定のStreamからXmlNodeを作成する
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public XmlNode LoadFromStream(Stream input)
        {
            // Stays null when the input contains no element.
            XmlNode node = null;
            
            System.Xml.XmlReader reader = System.Xml.XmlReader.Create(input);

            // Rootエレメントまで進める
            while(reader.Read()){
                // Declarations, comments and whitespace before the root are passed over; the break
                // stops reading after the root, so anything after it is not examined.
                if(System.Xml.XmlNodeType.Element == reader.NodeType){
                    node = this.LoadNode(reader);
                    break;
                }
            }

            // Closes the XmlReader; the stream is closed by the caller's using block.
            reader.Close();
            return node;
        }

        /// <summary>
        /// 指定のStringからXmlNodeを作成する
        /// </summary>
        /// <param name="xmlString">XMLファイルを表したstring文字列</param>
        /// <returns></returns>
        public XmlNode LoadFromString(string xmlString)
        {
            XmlNode node = null;

            // Same steps as LoadFromStream, reading from a StringReader over the text.
            System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new StringReader(xmlString));

            // Rootエレメントまで進める
            while (reader.Read())
            {
                if (System.Xml.XmlNodeType.Element == reader.NodeType)
                {
                    node = this.LoadNode(reader);
                    break;
                }
            }

            reader.Close();
            return node;
        }

        /// <summary>
        /// XmlReaderからXmlNodeを作成する
        /// </summary>
        /// <param name="reader">XmlReader</param>
        /// <returns>XmlNode</returns>
        private XmlNode LoadNode(System.Xml.XmlReader reader)
        {
            // Expects the reader to be on an element start; the local name, without any prefix,
            // becomes the node name.
            XmlNode node = new XmlNode
            {
                Name = reader.LocalName
            };

            // Every return below is preceded by PrintPop, so each element adds one push and one
            // pop.
            this.Logger.PrintPush(LogLevel.DEBUG, "Load Node \"" + node.Name + "\"");

            // Attributesをすべて読み込む
            if (reader.HasAttributes)
            {
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    // Moving to an attribute takes the reader off the element; the IsStartElement
                    // call below moves it back to the content node.
                    reader.MoveToAttribute(i);
                    node.Attributes.Add(reader.LocalName, reader.Value);
                }
            }

            // 空エレメントの場合は抜ける
            if (reader.IsStartElement() && reader.IsEmptyElement)
            {
                // An empty element such as <item/> has no matching EndElement, so returning here
                // stops the loop below from reading siblings as children.
                this.Logger.Print(LogLevel.DEBUG, node.Name + "is empty element.");
                this.Logger.PrintPop();
                return node;
            }

            // Valueを読み込む
            while (reader.Read())
            {
                // Example: <root a="1"><item/>hi</root> yields root with attribute a, one child
                // item and Text hi.
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        // The recursive call reads through the child's own end tag, so this loop
                        // resumes after the child.
                        node.Children.Add(this.LoadNode(reader));
                        break;
                    case System.Xml.XmlNodeType.Text:
                        // Text holds the value of the most recent text node.
                        node.Text = reader.Value;
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        this.Logger.PrintPop();
                        return node;
                    default:
                        // Comments, whitespace and other node kinds are skipped.
                        continue;
                }
            }

            // Returns what was read if the reader runs out before an end tag.
            this.Logger.PrintPop();
            return node;
        }
    }
}
