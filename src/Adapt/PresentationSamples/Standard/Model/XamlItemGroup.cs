/*
 * A serializable tree node: a named group with question and hyperlink text, its nested child
 * groups and its own items.
 */
using System;
using System.Collections.Generic;

namespace Adapt.PresentationSamples.Standard.Model
{
    [Serializable]
    public class XamlItemGroup
    {
        public string Name { get; set; }
        public string Question { get; set; }
        /// <summary>
        /// Both lists are created with the object and have no setter, so they are never null;
        /// callers add to them rather than replace them.
        /// </summary>
        public List<XamlItemGroup> Children { get; } = new List<XamlItemGroup>();
        public string Hyperlink { get; set; }
        public List<XamlItem> XamlItems { get; } = new List<XamlItem>();
    }
}
