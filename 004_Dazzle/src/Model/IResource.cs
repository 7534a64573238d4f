namespace Dazzle.Model
{
    /// <summary>
    /// An app or other resource that a provider offers.
    /// </summary>
    public interface IResource
    {
        /// <summary>The resource's id</summary>
        string RID { get; }

        /// <summary>The HKCU key, relative to the hive, that registers the installed resource</summary>
        string SubscriptionId { get; }

        string ImageFile16 { get; }
        string ImageFile32 { get; }
        string ImageFile48 { get; }
        string ImageFile256 { get; }

        /// <summary>Takes what newVersion holds in place of this resource's own details</summary>
        void MergeFromNewerVersion(IResource newVersion);
    }

    public enum SubscriptionState
    {
        Unsubscribed,
        Subscribed,
    }
}
