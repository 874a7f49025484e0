/*
 * Holds a plain tree node made of header text, a data source info object, a node type and a child
 * collection for nested nodes. Nothing here builds or walks the tree; callers fill Items
 * themselves. With the parameterless constructor, the header is empty, the info is null, the type
 * is Computer, and Items is an empty list.
 */
using Fenreria.Interfaces.DataSource;
using System.Collections.ObjectModel;

namespace Fenreria.DataSource.UI
{
    public class TreeViewNode
    {
        public TreeViewNode()
        {
        }

        public TreeViewNode(string header, IDSInfo info, TreeViewNodeType nodeType)
        {
            _header = header;
            _dsInfo = info;
            _nodeType = nodeType;
        }

        private IDSInfo _dsInfo;
        public IDSInfo DataSourceInfo
        {
            get { return _dsInfo; }
            set
            {
                _dsInfo = value;
            }
        }

        private TreeViewNodeType _nodeType = TreeViewNodeType.Computer;

        /// <summary>
        /// Gets/sets if this node of leaf or container of other nodes
        /// </summary>
        public TreeViewNodeType NodeType
        {
            get { return _nodeType; }
            set { _nodeType = value; }
        }

        private string _header = ""; //Text of the header 
        public string Header
        {
            get { return _header; }
            set { _header = value; }
        }

        private Collection<TreeViewNode> _items = new Collection<TreeViewNode>();
        public Collection<TreeViewNode> Items
        {
            get { return _items; }
            // The setter replaces the whole child collection, so references held to the old
            // collection no longer reflect this node.
            set { _items = value; }
        }
    }
}
