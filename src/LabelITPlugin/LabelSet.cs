using System.Collections.Generic;

namespace LabelITPlugin
{
    /// <summary>
    /// Represents a set of labels and manual element-label assignments
    /// </summary>
    public class LabelSet
    {
        /// <summary>Name of the label set</summary>
        public string Name { get; set; }

        /// <summary>Dictionary of label name -> LabelData</summary>
        public Dictionary<string, LabelData> Labels { get; set; }

        /// <summary>Dictionary of element GUID -> label name for manual assignments</summary>
        public Dictionary<string, string> ElementLabels { get; set; }

        /// <summary>True if this is a read-only demo label set</summary>
        public bool IsReadOnly { get; set; }

        /// <summary>Show or hide the pseudo-label "Unlabeled" in the UI</summary>
        public bool UnlabeledVisible { get; set; } = true;        
        
        /// <summary>Cached count of unlabeled elements (updated after applying labels)</summary>
        public int UnlabeledCount { get; set; }

        /// <summary>
        /// Creates a new empty LabelSet
        /// </summary>
        public LabelSet()
        {
        }
    }
}
