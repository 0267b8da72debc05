/*
 * In-memory tree of XML-like nodes, each with a name, attributes, text and ordered children. The
 * typed properties parse Text on every read and wrap any parse failure in XmlInvalidTypeException.
 * FindNode and FindNodes walk a path of child names, one name per level, starting from this node's
 * children rather than from the node itself. FindNode follows only the first match at each level,
 * while FindNodes collects every match. ToString renders the whole subtree as one brace-delimited
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace lorvoFen.xml {

    public class XmlNode {
        
        public string Name { get; set; }
        
        public List<XmlNode> Children { get; private set; }
        
        public Dictionary<string, string> Attributes { get; private set; }

        public string Text { get; set; }

        /// <summary>
        /// Any failure, whether empty, non-numeric or out of range, is rethrown as
        /// XmlInvalidTypeException naming this node and int.
        /// </summary>
        public int IntValue {
            get {
                try {
                    return int.Parse(Text);
                } catch (Exception) {
                    throw new XmlInvalidTypeException(this, typeof(int));
                }
            }
        }

        /// <summary>
        /// float.Parse uses the current culture, so whether "1.5" parses depends on the decimal
        /// separator in effect.
        /// </summary>
        public float FloatValue {
            get {
                try {
                    return float.Parse(Text);
                } catch (Exception) {
                    throw new XmlInvalidTypeException(this, typeof(float));
                }
            }
        }

        public double DoubleValue {
            get {
                try {
                    return double.Parse(Text);
                } catch (Exception) {
                    throw new XmlInvalidTypeException(this, typeof(double));
                }
            }
        }

        /// <summary>
        /// bool.Parse accepts only "True" or "False", ignoring case and surrounding whitespace;
        /// anything else, such as "1", becomes XmlInvalidTypeException.
        /// </summary>
        public bool BooleanValue {
            get {
                try {
                    return bool.Parse(Text);
                } catch (Exception) {
                    throw new XmlInvalidTypeException(this, typeof(bool));
                }
            }
        }

        /// <summary>
        /// Text starts empty rather than null, so ToString prints nothing for it and the parsers
        /// throw XmlInvalidTypeException.
        /// </summary>
        public XmlNode() {
            Children = new List<XmlNode>();
            Attributes = new Dictionary<string, string>();
            Text = string.Empty;
        }

        /// <summary>
        /// keys must hold at least one name. With ("a","b"), it takes the first child named a and
        /// looks for b among that child's children. If that a has no b, later siblings named a are
        /// not tried and null is returned.
        /// </summary>
        public XmlNode FindNode(params string[] keys) {
            if (keys.Length == 1) {
                return FindNode(keys[0]);
            }
            // Drops the first key, so the recursive call on the matched child works on the rest of
            // the path.
            var remainedKeys = new string[keys.Length - 1];
            Array.Copy(keys, 1, remainedKeys, 0, keys.Length - 1);
            foreach (var child in Children) {
                if (keys[0] == child.Name) {
                    return child.FindNode(remainedKeys);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first direct child whose name matches exactly and case-sensitively, or null.
        /// </summary>
        public XmlNode FindNode(string key) {
            foreach (var child in Children) {
                if (key == child.Name) {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike FindNode, every child matching each level is descended, so ("a","b") returns
        /// every b under every a, in child order.
        /// </summary>
        public List<XmlNode> FindNodes(params string[] keys) {
            if (keys.Length == 1) {
                return FindNodes(keys[0]);
            }
            var nodes = new List<XmlNode>();
            var remainedKeys = new string[keys.Length - 1];
            Array.Copy(keys, 1, remainedKeys, 0, keys.Length - 1);
            foreach (var child in Children) {
                if (keys[0] == child.Name) {
                    nodes.AddRange(child.FindNodes(remainedKeys));
                }
            }
            
            return nodes;
        }

        /// <summary>
        /// Returns an empty list, never null, when no child matches.
        /// </summary>
        public List<XmlNode> FindNodes(string key) {
            var nodes = new List<XmlNode>();
            foreach (var child in Children) {
                if (key == child.Name) {
                    nodes.Add(child);
                }
            }
            return nodes;
        }

        /// <summary>
        /// A node x with attribute k=v, one child y with text t, and its own text s gives "{x [k=v,
        /// ]{y t}s}". Every attribute, including the last, is followed by ", ".
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();
            sb.Append("{").Append(Name).Append(" ");
            if (0 < Attributes.Count) {
                sb.Append("[");
                foreach (var attrName in Attributes.Keys) {
                    sb.Append(attrName).Append("=").Append(Attributes[attrName]).Append(", ");
                }
                sb.Append("]");
            }
            if (0 < Children.Count) {
                foreach (var child in Children) {
                    sb.Append(child.ToString());
                }
            }
            sb.Append(Text);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
