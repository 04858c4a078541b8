using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.objectmodel
{
    /// <summary>
    /// Node of a change tree read from XML; each node carries an action, a name and either data
    /// text or child nodes.
    /// </summary>
    [XmlRoot("node")]
    public class DifferenceTreeNode : IXmlSerializable
    {
        /// <summary>
        /// Stays null until Children is read, so ChildCount and the indexer avoid allocating a
        /// list.
        /// </summary>
        private List<DifferenceTreeNode> _children = null;

        /// <summary>
        /// Action of current node
        /// </summary>
        [JsonName("action")]
        public NodeActions Action { get; set; }

        /// <summary>
        /// Name of current node
        /// </summary>
        [JsonName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Node data, if it has no children
        /// </summary>
        [JsonName("data")]
        public string Data { get; set; }

        /// <summary>
        /// Children of node (in most cases nodeless properties)
        /// </summary>
        [JsonName("children")]
        public List<DifferenceTreeNode> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new List<DifferenceTreeNode>();
                }
                return _children;
            }
            set
            {
                _children = value;
            }
        }
        
        /// <summary>
        /// Children count
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public int ChildCount
        {
            get
            {
                return _children != null ? _children.Count : 0;
            }
        }
        
        [XmlIgnore]
        [JsonIgnore]
        public DifferenceTreeNode this[string name]
        {
            get
            {
                if (_children == null)
                {
                    return null;
                }
                return _children.FirstOrDefault(node => node.Name == name);
            }
        }

        /// <summary>
        /// Removes child node
        /// </summary>
        /// <param name="name">Name of node</param>
        /// <returns>Result of operation</returns>
        public bool RemoveNode(string name)
        {
            if (ChildCount == 0)
            {
                return false;
            }

            var resultNode = _children.FirstOrDefault(child => child.Name == name);
            if (resultNode != null)
            {
                _children.Remove(resultNode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recursive check child node in node tree
        /// </summary>
        /// <param name="nodeName">Name of node</param>
        /// <param name="stack">
        /// How deep do we have to search it?
        /// 0 - only this node. 1 - children. 2 ... 
        /// Infinitive recursive operation if set negative value
        /// </param>
        /// <returns>Result of operation</returns>
        public bool ContainesNode(string nodeName, int stack = 0)
        {
            if (this.Name == nodeName)
            {
                return true;
            }

            if (stack != 0 && ChildCount > 0)
            {
                foreach (var child in _children)
                {
                     if(child.ContainesNode(nodeName, stack <= 0 ? -1 : stack - 1))
                     {
                         return true;
                     }
                }
            }
            return false;
        }

        /// <summary>
        /// Recursive find Parent node for child properties
        /// </summary>
        /// <param name="childName">Name of the child</param>
        /// <param name="childData">Data of the child</param>
        /// <returns>Searching result</returns>
        public DifferenceTreeNode GetParentNodeForChild(string childName, string childData)
        {
            if (ChildCount > 0)
            {
                //Searching for suitable children
                foreach (var child in _children)
                {
                    if (child.Name == childName && child.Data == childData)
                    {
                        return this;
                    }
                }

                //If not - dive in deeper
                DifferenceTreeNode resultNode = null;
                foreach (var child in _children)
                {
                    if (child.ChildCount > 0)
                    {
                        resultNode = child.GetParentNodeForChild(childName, childData);
                        if (resultNode != null)
                        {
                            return resultNode;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <returns>Null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialization method
        /// </summary>
        /// <param name="reader">XmlReader</param>
        public void ReadXml(XmlReader reader)
        {
            // The name attribute takes precedence; otherwise the element name is used.
            this.Name = reader.GetAttribute("name");
            if (this.Name == null)
            {
                this.Name = reader.Name;
            }

            // точно так же должно быть. если действие не указано явно, то это значит, что нода добавлена,
            // как пустой нод - ниоткуда не взята, а прост определена в самом начале.
            // нельзя делать дефолтным Set!!! это явно не корректно!!!
            string action = reader.GetAttribute("action");
            if (!string.IsNullOrEmpty(action))
            {
                this.Action = (NodeActions)Enum.Parse(typeof(NodeActions), action);
            }

            this.Data = reader.GetAttribute("data");

            // Must be read before Read() moves the reader off the element.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.Read();

            if (isEmptyElement)
            {
                return;
            }

            // Text content overrides any data attribute.
            if (reader.NodeType == XmlNodeType.Text)
            {
                Data = reader.ReadString();
            }
            else if (reader.NodeType == XmlNodeType.EndElement)
            {
                // в т.ч. если тип ноды определен в секции Inheritance, то это все равно нужно, т.к. если плохо все выше,
                // то все кончится плохо
                if (Data == null)
                {
                    Data = string.Empty;
                }
            }
            else
            {
                // Each child call consumes its own end tag, so the loop stops at this node's end
                // tag.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    DifferenceTreeNode child = new DifferenceTreeNode();
                    child.ReadXml(reader);
                    Children.Add(child);
                }
            }
            // Consumes this node's end tag, leaving the reader after it for the parent.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Not implemented method
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {

        }

        /// <summary>
        /// Serialization method
        /// </summary>
        /// <returns></returns>
        public void WriteString(StringBuilder sb, int level)
        {
            sb.Append(string.Format("[Node: Action='{0}', Name='{1}', Data='{2}'", Action, Name, Data));
            if (ChildCount > 0)
            {
                foreach (var child in Children)
                {
                    sb.AppendLine();
                    sb.Append('\t', level + 1);
                    child.WriteString(sb, level + 1);
                }
                sb.AppendLine();
                sb.Append('\t', level);
            }
            sb.Append("]");
        }
    }
}
