using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    /// <summary>
    /// One node of a TreeView: a header row with the expand button and Content, above the child
    /// nodes. A tap on the header expands or collapses the node; the expand button is made anew
    /// from ExpandButtonTemplate each time, so it shows the current state.
    /// </summary>
    public class TreeViewNode : StackLayout
    {
        readonly StackLayout header = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly ContentView expandButton = new ContentView();
        readonly ContentView content = new ContentView();
        readonly StackLayout childNodes = new StackLayout { Margin = new Thickness(20, 0, 0, 0), IsVisible = false };
        IList<TreeViewNode> children = new ObservableCollection<TreeViewNode>();
        DataTemplate expandButtonTemplate;

        public TreeViewNode()
        {
            header.Children.Add(expandButton);
            header.Children.Add(content);
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) });
            base.Children.Add(header);
            base.Children.Add(childNodes);
        }

        public View Content
        {
            get => content.Content;
            set => content.Content = value;
        }

        public DataTemplate ExpandButtonTemplate
        {
            get => expandButtonTemplate;
            set
            {
                expandButtonTemplate = value;
                UpdateExpandButton();
            }
        }

        public new IList<TreeViewNode> Children
        {
            get => children;
            set
            {
                children = value;
                childNodes.Children.Clear();
                foreach (var node in children)
                    childNodes.Children.Add(node);
                UpdateExpandButton();
            }
        }

        public bool ShowExpandButtonIfEmpty { get; set; }

        public bool IsExpanded
        {
            get => childNodes.IsVisible;
            set
            {
                childNodes.IsVisible = value;
                UpdateExpandButton();
            }
        }

        void UpdateExpandButton() => expandButton.Content = expandButtonTemplate?.CreateContent() as View;
    }
}
