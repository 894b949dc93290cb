using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// One named value read by an importer; it is converted once the setting's type is known.
    /// </summary>
    public abstract class ImportItem
    {
        /// <summary>
        /// The setting's name, its nested class names first, joined by dots ("Scope.Setting").
        /// </summary>
        public string Name { get; }

        protected ImportItem(string name)
        {
            this.Name = name;
        }

        public abstract object GetValue(Type valueType);
    }
}
