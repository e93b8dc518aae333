/*
 * Holds a name, a list of tags and a dictionary of named values; Copy lets subclasses take over
 * another instance's data.
 */
using System.Collections.Generic;

namespace Zero.Core.Kernel {
    /// <summary>
    /// A name, tags and named properties, shared by bindings, targets and the environment.
    /// </summary>
    public class MetaData : IMetaData {
        private readonly List<string> _tags = new List<string>();
        private readonly Dictionary<string, object> _all = new Dictionary<string, object>();

        public string Name { get; set; }

        public IList<string> Tags {
            get { return _tags; }
        }

        public IDictionary<string, object> All {
            get { return _all; }
        }

        public void Tag(string tag) {
            // Adding an existing tag does nothing, so a tag added through Tag occurs once.
            if (!_tags.Contains(tag))
                _tags.Add(tag);
        }

        public bool IsTagged(string tag) {
            return _tags.Contains(tag);
        }

        public void RemoveTag(string tag) {
            _tags.Remove(tag);
        }

        protected void Copy(MetaData other) {
            // Copy merges rather than replaces: the name is overwritten, tags are added without
            // duplicates, and properties with the same key are overwritten while others stay; the
            // values themselves are shared, not cloned.
            Name = other.Name;
            foreach (var tag in other._tags)
                Tag(tag);
            foreach (var pair in other._all)
                _all[pair.Key] = pair.Value;
        }
    }

    public interface IEnvironment : IMetaData { }
}
