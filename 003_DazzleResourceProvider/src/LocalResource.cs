/*
 * A resource built only from local data. The constructor copies each argument straight into a
 * property, and this class's own properties have private setters, so they do not change after
 * construction.
 */
using Dazzle.Model;
using Dazzle.Provider;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// A resource known only from what is on this machine, holding what it is given.
    /// </summary>
    public class LocalResource : ResourceBase, IResource
    {
        /// <summary>
        /// No argument is checked, so nulls are stored as given. rid goes into RID and imageFile
        /// into ImageFile32, which are both inherited from ResourceBase rather than declared here.
        /// </summary>
        public LocalResource(string providerId, string rid, SubscriptionState state, string name, string description,
            string imageFile, string url, string subscriptionId, string sha, bool hidden, bool dontDelete, string subscriptionInfoPage)
        {
            ProviderId = providerId;
            RID = rid;
            State = state;
            Name = name;
            Description = description;
            ImageFile32 = imageFile;
            Url = url;
            SubscriptionId = subscriptionId;
            Sha = sha;
            Hidden = hidden;
            DontDelete = dontDelete;
            SubscriptionInfoPage = subscriptionInfoPage;
        }

        public string ProviderId { get; private set; }
        public SubscriptionState State { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Url { get; private set; }
        public string Sha { get; private set; }
        public bool Hidden { get; private set; }
        public bool DontDelete { get; private set; }
        public string SubscriptionInfoPage { get; private set; }
    }
}
