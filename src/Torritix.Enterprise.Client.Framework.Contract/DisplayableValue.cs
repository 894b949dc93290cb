namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// A value as the program knows it (Invariant) and as a client shows it (Localized). Without a
    /// localized text the invariant value's text is shown.
    /// </summary>
    public sealed class DisplayableValue<T>
    {
        public T Invariant { get; }

        public string Localized { get; }

        public DisplayableValue(T invariant)
            : this(invariant, invariant?.ToString())
        {
        }

        public DisplayableValue(T invariant, string localized)
        {
            Invariant = invariant;
            Localized = localized;
        }

        public override string ToString()
        {
            return Localized;
        }
    }
}
