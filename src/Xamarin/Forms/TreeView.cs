using System.Collections.Generic;

namespace Xamarin.Forms
{
    /// <summary>
    /// A scrolling list of TreeViewNode trees; RootNodes are the top-level nodes.
    /// </summary>
    public class TreeView : ScrollView
    {
        readonly StackLayout nodes = new StackLayout();
        IList<TreeViewNode> rootNodes;

        public TreeView()
        {
            Content = nodes;
        }

        public IList<TreeViewNode> RootNodes
        {
            get => rootNodes;
            set
            {
                rootNodes = value;
                nodes.Children.Clear();
                foreach (var node in value)
                    nodes.Children.Add(node);
            }
        }
    }
}
