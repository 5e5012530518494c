/*
 * Builds the FAQ screen from an XML file embedded in the assembly. The XML is deserialized into a
 * XamlItemGroup, and its groups are turned recursively into TreeViewNode rows for TheTreeView.
 * Each appearance logs an analytics event and reloads the header images, but the tree itself is
 * built only on the first appearance. A row shows a question, a tappable link, or a plain name,
 * and leaf rows show each item's Key. ExpandButtonContent draws each row's expand glyph from that
 * row's children and expanded state.
 */
using Adapt.PresentationSamples.Standard.Model;
using PerDiem.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Point = Xamarin.Forms.Point;
using Size = Xamarin.Forms.Size;




namespace PerDiem
{
    public partial class FAQPage : ContentPage
    {
        /// <summary>
        /// Set on the first appearance so the tree is built once; later appearances return before
        /// rebuilding and keep the RootNodes already assigned.
        /// </summary>
        bool _IsLoaded;

        public FAQPage()
        {
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            
            // Runs before the load guard, so every visit to the page is logged, not just the
            // first.
            DependencyService.Get<IAnalyticsService>().LogEvent("FAQ_Tapped");

            // Black at 0.7 alpha, so content behind the footer shows through faintly.
            usgov_footer1.BackgroundColor = new Color(0, 0, 0, .7);

            // Image sources are reassigned on every appearance; each name must match an embedded
            // resource in this assembly or no image shows.
            ResourcesIcon.Source = ImageSource.FromResource("PerDiem.Resources.FAQResources.png",
                typeof(FAQPage).GetTypeInfo().Assembly);

            FlagIcon.Source = ImageSource.FromResource("PerDiem.Resources.IconFlag.png",
                typeof(FAQPage).GetTypeInfo().Assembly);

            //For some reason the re-bind is blowing away some of the bindings on the label.
            if (_IsLoaded) return;

            _IsLoaded = true;
            
            // The XML is read from the assembly that holds MainPage, and the stream is disposed
            // with the reader when the using block ends.
            using (StreamReader reader = new StreamReader(typeof(MainPage).GetTypeInfo().Assembly.GetManifestResourceStream("PerDiem.Resources.FAQItemGroups.xml")))
            {
                var text = reader.ReadToEnd();
                // The deserialized root has no row of its own; only its child groups become
                // top-level nodes.
                var itemGroups = ProcessXamlItemGroups((XamlItemGroup)DeserialiseObject(text, typeof(XamlItemGroup)));

                TheTreeView.RootNodes = itemGroups;
            }

            // Reached only on the first appearance, because the guard above returns earlier on
            // later ones.
            base.OnAppearing();
        }


        /// <summary>
        /// Makes one node per child group of xamlItemGroups: a question, a link or a plain name.
        /// A group's own child groups become its child nodes; a group without any gets one leaf
        /// per XamlItem instead.
        /// </summary>
        static ObservableCollection<TreeViewNode> ProcessXamlItemGroups(XamlItemGroup xamlItemGroups)
        {
            ObservableCollection<TreeViewNode> rootNodes = new ObservableCollection<TreeViewNode>();

            foreach (var xamlItemGroup in xamlItemGroups.Children)
            {
                Label label = new Label { VerticalOptions = LayoutOptions.Center, TextColor = Color.White, FontSize = 16 };
                label.SetBinding(Label.TextProperty, "Name");

                Label question_label = null;
                Label hyperlink_label = null;
                // Question is checked before Hyperlink, so a group with both is shown as a
                // question; with neither, only the Name label is used.
                if (xamlItemGroup.Question != null)
                {
                    question_label = new Label { TextColor = Color.White, FontSize = 15 };
                    question_label.SetBinding(Label.TextProperty, "Question");
                }
                else if (xamlItemGroup.Hyperlink != null)
                {
                    hyperlink_label = new Label { TextColor = Color.LightBlue, FontSize = 15, TextDecorations = TextDecorations.Underline };
                    hyperlink_label.SetBinding(Label.TextProperty, "Name");
                }

                // The Name label is built for every group but is displayed only when neither a
                // question nor a hyperlink label was made.
                TreeViewNode groupTreeViewNode = CreateTreeViewNode(xamlItemGroup, label, false, question_label, hyperlink_label);

                // A group with child groups recurses; its own XamlItems are then not turned into
                // nodes.
                if (xamlItemGroup.Children.Count > 0)
                {
                    groupTreeViewNode.Children = ProcessXamlItemGroups(xamlItemGroup);
                }
                else
                {
                    ProcessXamlItems(groupTreeViewNode, xamlItemGroup);
                }

                rootNodes.Add(groupTreeViewNode);
            }

            return rootNodes;
        }

        /// <summary>
        /// Replaces node.Children with a new collection holding one leaf per XamlItem, in document
        /// order.
        /// </summary>
        static void ProcessXamlItems(TreeViewNode node, XamlItemGroup xamlItemGroup)
        {
            ObservableCollection<TreeViewNode> children = new ObservableCollection<TreeViewNode>();

            foreach (var child in xamlItemGroup.XamlItems)
            {
                CreateXamlItem(children, child);
            }

            node.Children = children;
        }

        static void CreateXamlItem(IList<TreeViewNode> children, XamlItem xamlItem)
        {
            // The top margin of -15 pulls each leaf label 15 units up toward its parent row.
            Label label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                Margin = new Thickness(20, -15, 0, 0),
            };

            label.SetBinding(Label.TextProperty, "Key");

            // With no question or hyperlink label passed, this takes the plain-label branch.
            TreeViewNode child = CreateTreeViewNode(xamlItem, label, true);

            children.Add(child);
        }

        /// <summary>
        /// The layout is chosen by which optional label is non-null, with the question tested
        /// first. Every branch gives the node an expand-button template bound to the node itself.
        /// </summary>
        static TreeViewNode CreateTreeViewNode(object bindingContext, Label label, bool isItem, Label question_label = null, Label hyperlink_label = null)
        {

            if (question_label != null)
            {
                TreeViewNode child = new TreeViewNode { BindingContext = bindingContext, Content = new StackLayout {Children ={ question_label }, Orientation = StackOrientation.Vertical, Margin = new Thickness(10, 15,0,0)} };
                // The lambda captures child, so each button it creates gets this node as its
                // binding context.
                child.ExpandButtonTemplate = new DataTemplate(() => new ExpandButtonContent { BindingContext = child });
                return child;

            }
            else if (hyperlink_label != null)
            {
                TreeViewNode child = new TreeViewNode { BindingContext = bindingContext, 
                    Content = new StackLayout 
                        {
                        Children ={ hyperlink_label, new ResourceImage { Resource = "PerDiem.Resources.FolderOpen.png", HeightRequest = 16, WidthRequest = 16, Margin = new Thickness(0,10,0,0)} }, 
                        Orientation = StackOrientation.Horizontal 
                        } 
                    };

                child.ExpandButtonTemplate = new DataTemplate(() => new ExpandButtonContent { BindingContext = child });

                // A tap casts the binding context to XamlItemGroup and opens its Hyperlink; a
                // value that is not an absolute URI makes the Uri constructor throw at tap time.
                child.Content.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        Device.OpenUri(new Uri(((XamlItemGroup)bindingContext).Hyperlink));
                    })
                });

                return child;
            }

            else
            {

                TreeViewNode child = new TreeViewNode { BindingContext = bindingContext, Content = new StackLayout { Children = { label }, Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 0, 0, 0) } };
                child.ExpandButtonTemplate = new DataTemplate(() => new ExpandButtonContent { BindingContext = child });
                return child;

            }
        }

        private async void TheTreeView_SelectedItemChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the glyph each time the binding context changes, not when the node later
        /// expands or collapses.
        /// </summary>
        public class ExpandButtonContent : ContentView
        {
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var node = BindingContext as TreeViewNode;

                // A null or empty Children collection counts as collapsed.
                bool isCollapsed = node.Children == null || node.Children.Count == 0;

               

                if (isCollapsed && !node.ShowExpandButtonIfEmpty)
                {
                    Content = new ResourceImage { Resource = isCollapsed ? "" : "PerDiem.Resources.FolderOpen.png", HeightRequest = 16, WidthRequest = 16 };
                }
                else
                {
                    // An expanded node shows CollpsedGlyph and a collapsed one shows OpenGlyph, at
                    // 12 by 12 with a right margin of 20.
                    Content = new ResourceImage { Resource = node.IsExpanded ? "PerDiem.Resources.CollpsedGlyph.png" : "PerDiem.Resources.OpenGlyph.png", HeightRequest = 12, WidthRequest = 12, Margin = new Thickness(0, 10, 20, 0) };

                }
            }
        }


        /// <summary>
        /// DTDs are ignored and no resolver is set, so no external entities are fetched. Malformed
        /// XML makes Deserialize throw InvalidOperationException, and the caller casts the result
        /// to the expected type.
        /// </summary>
        public static object DeserialiseObject(string source, Type targetType)
        {
            XmlSerializer serializer = new XmlSerializer(targetType);
            StringReader reader = new StringReader(source);
            XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
            return serializer.Deserialize(xmlReader);
        }
    }
}
