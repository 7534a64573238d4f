using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml;
using Dazzle.DB;
using Dazzle.Model;
using Dazzle.Provider;
using System.Drawing.Drawing2D;

namespace Dazzle.ResourceProvider
{
    [Flags]
    public enum Details : uint
    {
        None                  = 0,
        Nothing               = 0, // same as None

        /// <summary>Which association this file extension is registered to</summary>
        FTAFileExtension      = 1 << 0,

        /// <summary>non bitmap data used to download and register icons</summary>
        LegacyIcon            = 1 << 2,

        Icon16                = 1 << 30,
        Icon32                = 1 << 3,
        Icon48                = 1 << 4,
        Icon256               = 1u << 31,

        LegacyStoreAppIds     = 1 << 7,

        /// <summary>
        /// All bits set. Used to mark that nothing has been fetched from the network yet.
        /// </summary>
        _AllPossibleValues    = ~0u,
        /// <summary>
        /// Every icon size, so the AllIcons check in GetDetails covers each of them.
        /// </summary>
        AllIcons              = Icon16 | Icon32 | Icon48 | Icon256,
    }

    public static class DetailsEx
    {
        /// <summary>
        /// Yields each named non-zero flag that is fully contained in details. None and Nothing are
        /// skipped, and _AllPossibleValues is yielded only when every bit is set.
        /// </summary>
        public static IEnumerable<Details> Flags(this Details details)
        {
            foreach (Details d in Enum.GetValues(typeof(Details)))
                if (d > 0 && (details | d) == details)
                    yield return d;
        }
    }

    /// <summary>
    /// For resource providers that can obtain actual icon data from the server periodically.
    /// This class handles downloading the icon data and caching it in the icon filesystem.
    /// </summary>
    public abstract class ResourceImageCacheBase : ResourceBase, IResource
    {
        /// <summary>
        /// A shared 1x1 sentinel returned when scaling has nothing to scale. It is compared by
        /// reference.
        /// </summary>
        static readonly Bitmap noBitmap = new Bitmap(1, 1);

        #region Data

        private string icon256file = null;
        private string icon48file  = null;  // high-res image
        private string icon32file  = null;  // med-res image
        private string icon16file  = null;  // small image
        private string localIconFile = null; // wizard-chosen image (should only occur for TSClient sessions)

        // When you add another icon size, be sure to update "AllIcons" above.

        #endregion

        #region Abstract Methods

        /// <returns>A key used to store and retrieve the bitmap</returns>
        protected abstract string iconKey(Details type);

        protected abstract void Provider_GetDetails(Details getFromNetwork, bool allowCredUI);
        #endregion

        #region State

        /// <summary>
        /// Bits set in these masks mean not yet tried from that source. A bit is cleared once the
        /// attempt is made, whether or not it succeeded.
        /// </summary>
        private Details uncheckedFromCache = Details.AllIcons;
        private Details uncheckedFromNetwork = Details._AllPossibleValues;
        private Details detailsGot;

        // We have to be quite careful about which image collections
        // we return data for, as NotifyPropertyChanged may not be called
        // if the Icon is incomplete, meaning that the GUI wont know it
        // needs to query the image again.


        protected Details DetailsGot
        {
            get { return detailsGot; }
        }

        protected Details DetailsAttempted
        {
            get
            {
                // 1's here mean "Attempted as well as Got"
                return detailsGot | (~uncheckedFromNetwork) | (~uncheckedFromCache);
            }
        }

        protected void NoteDetailsGot(Details d)
        {
            detailsGot |= d;
        }

        protected void NoteCheckedFromNetwork(Details details)
        {
            uncheckedFromNetwork &= ~details;
        }

        /// <summary>
        /// Forces d to be refetched from the network. It skips the cache and forgets the current
        /// file names, so the getters cannot return stale icons.
        /// </summary>
        protected void ResetDetailsToGetFromNetwork(Details d)
        {
            uncheckedFromNetwork |= d;
            uncheckedFromCache &= ~d;  // dont even look in cache for new results
            detailsGot &= ~d;

            // erase the current file reference - tho this might not kill a reference held by the db
            if (IsSet(d, Details.Icon16)) icon16file = null;
            if (IsSet(d, Details.Icon32)) icon32file = null;
            if (IsSet(d, Details.Icon48)) icon48file = null;
            if (IsSet(d, Details.Icon256)) icon256file = null;
        }

        private Details GetDetailsFromCache(Details requestedDetails) 
        {
            Details remainingDetails;

            // Checks only what was requested, not yet checked in the cache, and not already got.
            // Each size therefore hits the cache at most once until it is reset.
            Details checkDetails =
                (requestedDetails & uncheckedFromCache) &
                ~detailsGot;

            // avoid further activity if we've already checked the cache for this content.
            if (checkDetails == 0)
                return requestedDetails & ~detailsGot;

            if (IsSet(checkDetails, Details.Icon16)) ImageFile16 = ImageFileCache.Get(iconKey(Details.Icon16));
            if (IsSet(checkDetails, Details.Icon32)) ImageFile32 = ImageFileCache.Get(iconKey(Details.Icon32));
            if (IsSet(checkDetails, Details.Icon48)) ImageFile48 = ImageFileCache.Get(iconKey(Details.Icon48));
            if (IsSet(checkDetails, Details.Icon256)) ImageFile256 = ImageFileCache.Get(iconKey(Details.Icon256));

            // clear all the bits we checked - leaving only bits on we have yet to check
            uncheckedFromCache &= ~checkDetails;

            // because some of the icons may have been found in the cache,
            // discount those from the things we still need to fetch. 
            // NB: other icon-checking threads may modify this any time.
            // We only store the value minutely for performance (but it does help readability)
            // It is a temporary copy rather than a cache.

            remainingDetails = requestedDetails & ~detailsGot;

            return remainingDetails;
        }

        protected void GetDetails_ForceCacheCheck(Details requestedDetails, bool allowCredUI)
        {
            uncheckedFromCache |= requestedDetails;
            GetDetails(requestedDetails, allowCredUI);
        }

        /// <summary>
        /// Order is memory, then disk cache, then network, then scaling. Each stage passes on only
        /// the bits it could not satisfy.
        /// </summary>
        protected void GetDetails(Details requestedDetails, bool allowCredUI)
        {
            // THREAD ISSUE:
            // calling code may request data that has popped into our memory
            // cache after it did its own check.
            requestedDetails &= ~detailsGot;
            if (requestedDetails == 0)
                return;

            // check the caches first...
            requestedDetails = GetDetailsFromCache(requestedDetails);

            // cache might have fulfilled whole request...
            if (requestedDetails == 0)
                return;

            // get them from the network or wherever else the provider implements them from
            requestedDetails = GetDetailsFromNetwork(requestedDetails, allowCredUI);

            Bitmap iconOriginal = null;
            Bitmap iconNew = null;

            if ((requestedDetails & Details.AllIcons) != 0)
            {
                using (Tracer.Icon.Block("Scale icons as necessary for {0} {1}", RID, requestedDetails))
                {
                    AssertBitsets(IsSet(detailsGot, Details.Icon32) == (icon32file != null));
                    if ((requestedDetails & Details.Icon32) != 0)
                    {
                        using (Tracer.Icon.Block("Get Legacy icon and convert to Icon32"))
                        {
                            // After any network fetch, Icon32 falls back to the legacy icon data.
                            // The error is traced only when that gave no size 32 image either.
                            GetDetailsFromNetwork(Details.LegacyIcon, allowCredUI);
                            AssertBitsets(IsSet(detailsGot, Details.Icon32) == (icon32file != null));

                            if (icon32file == null)
                                Tracer.Icon.Error("Couldn't get a fallback size 32 image for resource \"{0}\"", RID);
                        }
                    }

                    AssertBitsets(IsSet(detailsGot, Details.Icon48) == (icon48file != null));
                    // Icon48 is scaled up from Icon32, and Icon256 from Icon48. The 48 step runs
                    // first, so its output can feed the 256 step.
                    if ((requestedDetails & Details.Icon48) == Details.Icon48)
                    {
                        using (Tracer.Icon.Block("Get icon32 and scale to Icon48"))
                        {
                            AssertBitsets(IsSet(detailsGot, Details.Icon32) == (icon32file != null));

                            // Here we expect that if Icon32 is not present in the resource
                            // then the above needed to get it and it should be now.
                            // This divergence in expectations is related to caching concerns.
                            if (!IsSet(detailsGot, Details.Icon32))
                                GetDetails_ForceCacheCheck(Details.Icon32, false);

                            if (icon32file != null)
                            {
                                // Both bitmaps are disposed after Put has written the scaled image
                                // to the cache.
                                using (iconOriginal = new Bitmap(icon32file))
                                using (iconNew = ScaleBitmap(iconOriginal, 48))
                                    ImageFile48 = ImageFileCache.Put(iconKey(Details.Icon48), iconNew);
                            }
                            else Tracer.Icon.Error("Couldn't get a scaled size 48 image for resource \"{0}\"", RID);
                        }
                    }

                    // ensure the 256x256 image exists
                    if ((requestedDetails & Details.Icon256) == Details.Icon256)
                    {
                        using (Tracer.Icon.Block("Get icon48 and scale to Icon"))
                        {
                            AssertBitsets(IsSet(detailsGot, Details.Icon48) == (icon48file != null));

                            // Here we expect that if Icon48 is not present in the resource
                            // then the above needed to get it and it should be now.
                            // This divergence in expectations is related to caching concerns.
                            if (!IsSet(detailsGot, Details.Icon48))
                                GetDetails_ForceCacheCheck(Details.Icon48, false);

                            if (icon48file != null)
                            {
                                using (iconOriginal = new Bitmap(icon48file))
                                using (iconNew = ScaleBitmap(iconOriginal, 256))
                                    ImageFile256 = ImageFileCache.Put(iconKey(Details.Icon256), iconNew);
                            }
                            else Tracer.Icon.Error("Couldn't get a scaled size 256 image for resource \"{0}\"", RID);
                        }
                    }

                    // ensure the 16x16 image exists if we have any other images 
                    AssertBitsets(IsSet(detailsGot, Details.Icon16) == (icon16file != null));
                    if ((requestedDetails & Details.Icon16) == Details.Icon16)
                    {
                        using (Tracer.Icon.Block("Get icon32 and scale to Icon16"))
                        {
                            // Only an Icon32 file produces the 16 size.
                            if (!IsSet(detailsGot, Details.Icon32))
                                GetDetails_ForceCacheCheck(Details.Icon32, false);

                            if (icon32file != null)
                            {
                                using (iconOriginal = new Bitmap(icon32file))
                                using (iconNew = ScaleBitmap(iconOriginal, 16))
                                    ImageFile16 = ImageFileCache.Put(iconKey(Details.Icon16), iconNew);
                            }
                            else Tracer.Icon.Error("Couldn't get a scaled size 16 image for resource \"{0}\"", RID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the four icon sizes are stored. Any other id is ignored.
        /// </summary>
        protected void CacheImage(Details id, Image icon)
        {
            if (id == Details.Icon16) ImageFile16 = ImageFileCache.Put(iconKey(id), icon);
            else if (id == Details.Icon32) ImageFile32 = ImageFileCache.Put(iconKey(id), icon);
            else if (id == Details.Icon48) ImageFile48 = ImageFileCache.Put(iconKey(id), icon);
            else if (id == Details.Icon256) ImageFile256 = ImageFileCache.Put(iconKey(id), icon);
        }

        protected void CacheImage(Details id, byte[] pngIconData)
        {
            if (id == Details.Icon16) ImageFile16 = ImageFileCache.Put(iconKey(id), pngIconData);
            else if (id == Details.Icon32) ImageFile32 = ImageFileCache.Put(iconKey(id), pngIconData);
            else if (id == Details.Icon48) ImageFile48 = ImageFileCache.Put(iconKey(id), pngIconData);
            else if (id == Details.Icon256) ImageFile256 = ImageFileCache.Put(iconKey(id), pngIconData);
        }

        private Details GetDetailsFromNetwork(Details requestedDetails, bool allowCredUI)
        {
            // Asks the provider only once per detail. Afterwards the bits are cleared, even if the
            // provider got nothing, until ResetDetailsToGetFromNetwork is called.
            Details fetchDetails = requestedDetails & uncheckedFromNetwork;
            if (fetchDetails != 0)
            {
                using (Tracer.Misc.Block(TraceKind.Network, "GetDetails from Network for {0} {1}", RID, requestedDetails))
                    Provider_GetDetails(fetchDetails, allowCredUI);

                ProblemReporter.CallComplete();
                uncheckedFromNetwork &= ~fetchDetails;
            }

            requestedDetails &= ~detailsGot;

            return requestedDetails;
        }

        private static Bitmap ScaleBitmap(Bitmap src, int newsize)
        {
            // Null or sentinel input returns the sentinel, and a failure a new 1x1 image, which
            // callers dispose. Callers then cache the 1x1 image in place of a scaled one.
            if (src == null || src == noBitmap)
                return noBitmap;

            try
            {
                // Always draws into a square, so non-square sources are stretched. Example: 32x24
                // scaled to 48 becomes 48x48.
                Bitmap newbmp = new Bitmap(newsize, newsize, PixelFormat.Format32bppArgb);
                using (Graphics gfx = Graphics.FromImage(newbmp))
                {
                    gfx.CompositingQuality = CompositingQuality.HighQuality;
                    gfx.SmoothingMode = SmoothingMode.HighQuality;
                    gfx.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gfx.DrawImage(src, 0, 0, newsize, newsize);
                }
                return newbmp;
            }
            catch (Exception e)
            {
                Tracer.Icon.Error(e, "ScaleBitmap");
                return new Bitmap(1, 1);
            }
        }

        #endregion

        protected static bool IsSet(Details details, Details bit)
        {
            return (details & bit) == bit;
        }

        #region Debugging

        private static void AssertBitsets(bool p)
        {
        }

        private static void AssertImageState(bool gotimage, string imagefile)
        {
        }

        #endregion

        #region Constructors

        protected ResourceImageCacheBase() { }

        protected ResourceImageCacheBase(XmlElement e)
            : base(e) { }

        #endregion

        #region DBDump

        public override void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement child = parent.AppendChild("ResourceBase2");
            DbDumpSelf(child, options);
        }

        public override void DbDumpSelf(XmlElement e, string options)
        {
            try
            {
                base.DbDumpSelf(e, options);
                XmlElement images = e.AppendChild("Images");
                if (icon16file != null) images.AppendChild("Img16").InnerText = icon16file;
                if (icon32file != null) images.AppendChild("Img32").InnerText = icon32file;
                if (icon48file != null) images.AppendChild("Img48").InnerText = icon48file;
            }
            catch (Exception ex)
            {
                e.AppendChild("Exception").InnerText = ex.Message;
            }
        }

        #endregion

        public override string ImageFile16
        {
            get
            {
                AssertImageState(IsSet(detailsGot, Details.Icon16), icon16file);
                // bit inefficient but hard to get around given the flow per-resource:
                // since we dont check teh cache first on the GUI thread, we need
                // to request a low-priority background thread check for the cache.
                if (GetDetailsFromCache(Details.Icon16) == Details.Icon16)
                    BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder(
                        "Icon16-" + RID, () => GetDetails_ForceCacheCheck(Details.Icon16, false));

                // we have no image, use the default if we have one.
                if (icon16file == null)
                    icon16file = ResourceUtils.CopyToTempImageFile(localIconFile);

                return icon16file;
            }
            // A property change is raised only for a new non-null name. Setting null clears the
            // file but leaves the got bit set.
            protected set
            {
                string oldFilename = icon16file;
                icon16file = value;

                if (value != null && !value.Equals(oldFilename))
                {
                    detailsGot |= Details.Icon16;
                    NotifyPropertyChanged("ImageFile16");
                }
            }
        }

        public void GetDetailsFromNetworkIfNecessary(Details d, bool allowCredUI)
        {
            GetDetails_ForceCacheCheck(d, allowCredUI);
        }
        
        public override string ImageFile32
        {
            get
            {
                AssertImageState(IsSet(detailsGot, Details.Icon32), icon32file);
                // bit inefficient but hard to get around given the flow per-resource:
                // since we dont check teh cache first on the GUI thread, we need
                // to request a low-priority background thread check for the cache.
                if (GetDetailsFromCache(Details.Icon32) == Details.Icon32)
                    BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder(
                        "Icon32-" + RID, () => GetDetails_ForceCacheCheck(Details.Icon32, false));

                // we have no image, use the default if we have one.
                if (icon32file == null)
                    icon32file = ResourceUtils.CopyToTempImageFile(localIconFile);

                return icon32file;
            }
            protected set
            {
                string oldFilename = icon32file;
                icon32file = value;

                if (value != null && !value.Equals(oldFilename))
                {
                    detailsGot |= Details.Icon32;
                    NotifyPropertyChanged("ImageFile32");
                }
            }
        }

        public override string ImageFile48
        {
            get
            {
                AssertImageState(IsSet(detailsGot, Details.Icon48), icon48file);

                if (GetDetailsFromCache(Details.Icon48) == Details.Icon48)
                    BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder(
                        "Icon48-" + RID, () => GetDetails_ForceCacheCheck(Details.Icon48, false));

                // we have no image, use the default if we have one.
                if (icon48file == null)
                    icon48file = ResourceUtils.CopyToTempImageFile(localIconFile);

                return icon48file;
            }
            protected set
            {
                string oldFilename = icon48file;
                icon48file = value;

                if (value != null && !value.Equals(oldFilename))
                {
                    detailsGot |= Details.Icon48;
                    NotifyPropertyChanged("ImageFile48");
                }
            }
        }

        public override string ImageFile256
        {
            get
            {
                AssertImageState(IsSet(detailsGot, Details.Icon256), icon256file);
                // bit inefficient but hard to get around given the flow per-resource:
                // since we dont check teh cache first on the GUI thread, we need
                // to request a low-priority background thread check for the cache.
                if (GetDetailsFromCache(Details.Icon256) == Details.Icon256)
                    BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder(
                        "Icon256-" + RID, () => GetDetails_ForceCacheCheck(Details.Icon256, false));

                // we have no image, use the default if we have one.
                if (icon256file == null)
                    icon256file = ResourceUtils.CopyToTempImageFile(localIconFile);

                return icon256file;
            }
            protected set
            {
                string oldFilename = icon256file;
                icon256file = value;

                if (value != null && !value.Equals(oldFilename))
                {
                    detailsGot |= Details.Icon256;
                    NotifyPropertyChanged("ImageFile256");
                }
            }
        }

        #region IResource Members

        public override void MergeFromNewerVersion(IResource newVersion)
        {
            base.MergeFromNewerVersion(newVersion);

            ResourceImageCacheBase newRes = newVersion as ResourceImageCacheBase;
            if (newRes != null)
            {
                if (newRes.icon16file != null) ImageFile16 = newRes.icon16file;
                if (newRes.icon32file != null) ImageFile32 = newRes.icon32file;
                if (newRes.icon48file != null) ImageFile48 = newRes.icon48file;
                if (newRes.icon256file != null) ImageFile256 = newRes.icon256file;
                // Files come in through the setters, so property changes fire, and the newer
                // version's got bits are merged in. The local icon is always replaced, even with
                // null.
                detailsGot |= newRes.detailsGot;
                localIconFile = newRes.localIconFile;
            }
        }

        /// <summary>
        /// Queues only the 48 size. In GetDetails that also obtains Icon32 on the way.
        /// </summary>
        public void LazyGetIcons()
        {
            AssertBitsets(IsSet(detailsGot, Details.Icon32) == (icon32file != null));
            AssertBitsets(IsSet(detailsGot, Details.Icon48) == (icon48file != null));

            if (IsSet(detailsGot, Details.Icon48) == false)
                BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder(
                    "Icon48-" + RID, () => GetDetails_ForceCacheCheck(Details.Icon48, false));
        }

        public void RegisterLocalImageFile(string imageFile)
        {
            localIconFile = imageFile;
        }
        #endregion
    }
}
