/*
 * A serializable pair of strings, a key and an answer, with no validation or behavior.
 */
using System;

namespace Adapt.PresentationSamples.Standard.Model
{
    [Serializable]
    public class XamlItem
    {
        public string Key { get; set; }
        public string Answer { get; set; }
    }
}
