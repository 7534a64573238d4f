using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Xml;
using Dazzle.ResourceProvider;
using Xunit;

namespace Dazzle.Tests
{
    /// <summary>
    /// A provider's resource, as a library's caller writes one: it answers each size asked for
    /// that it holds, as an image of that size, and the legacy icon, when it holds one, as Icon32.
    /// </summary>
    class ProviderResource : ResourceImageCacheBase
    {
        readonly Details held;
        public int ProviderCalls;

        public ProviderResource(string rid, Details held)
        {
            RID = rid;
            this.held = held;
        }

        protected override string iconKey(Details type)
        {
            return RID + "-" + type;
        }

        protected override void Provider_GetDetails(Details getFromNetwork, bool allowCredUI)
        {
            ProviderCalls++;
            foreach (Details size in new[] { Details.Icon16, Details.Icon32, Details.Icon48, Details.Icon256 })
                if (IsSet(getFromNetwork & held, size))
                    using (var image = new Bitmap(SizeOf(size), SizeOf(size)))
                        CacheImage(size, image);
            if (IsSet(getFromNetwork & held, Details.LegacyIcon))
                using (var image = new Bitmap(32, 32))
                    CacheImage(Details.Icon32, image);
        }

        public static int SizeOf(Details size)
        {
            return size == Details.Icon16 ? 16 : size == Details.Icon32 ? 32 : size == Details.Icon48 ? 48 : 256;
        }
    }

    public class ResourceImageCacheBaseTests
    {
        public ResourceImageCacheBaseTests()
        {
            Sandbox.Init();
        }

        static string NewRid()
        {
            return "app" + Guid.NewGuid().ToString("N");
        }

        static void AssertImage(string file, int size)
        {
            Assert.NotNull(file);
            using (var image = new Bitmap(file))
                Assert.Equal(new Size(size, size), image.Size);
        }

        [Fact]
        public void Icon48IsScaledFromTheProvidersIcon32AndCachedForTheNextResource()
        {
            string rid = NewRid();
            var first = new ProviderResource(rid, Details.Icon32);

            first.GetDetailsFromNetworkIfNecessary(Details.Icon48, false);

            AssertImage(first.ImageFile48, 48);
            Assert.StartsWith(Config.ImageCacheDir, first.ImageFile48);

            var second = new ProviderResource(rid, Details.Icon32);
            second.GetDetailsFromNetworkIfNecessary(Details.Icon48, false);

            Assert.Equal(first.ImageFile48, second.ImageFile48);
            Assert.Equal(0, second.ProviderCalls);
        }

        [Fact]
        public void CachedIcon256IsReadByTheNextResource()
        {
            string rid = NewRid();
            var first = new ProviderResource(rid, Details.Icon256);
            first.GetDetailsFromNetworkIfNecessary(Details.Icon256, false);

            var second = new ProviderResource(rid, Details.None);

            AssertImage(second.ImageFile256, 256);
            Assert.Equal(first.ImageFile256, second.ImageFile256);
        }

        [Theory]
        [InlineData(Details.Icon256, Details.Icon32)]
        [InlineData(Details.Icon16, Details.Icon32 | Details.Icon48)]
        public void SizeAskedAloneIsMadeByScaling(Details asked, Details held)
        {
            var resource = new ProviderResource(NewRid(), held);

            resource.GetDetailsFromNetworkIfNecessary(asked, false);

            AssertImage(asked == Details.Icon16 ? resource.ImageFile16 : resource.ImageFile256, ProviderResource.SizeOf(asked));
        }

        [Fact]
        public void LegacyFallbackTracesNoErrorWhenIcon32IsGot()
        {
            var resource = new ProviderResource(NewRid(), Details.LegacyIcon);
            using (var trace = new TraceCapture())
            {
                resource.GetDetailsFromNetworkIfNecessary(Details.Icon32, false);

                AssertImage(resource.ImageFile32, 32);
                Assert.DoesNotContain(trace.Lines, l => l.Contains("Couldn't get a fallback size 32 image"));
            }
        }

        [Fact]
        public void LazyGetIconsFetchesInTheBackgroundAndNotifies()
        {
            var resource = new ProviderResource(NewRid(), Details.Icon32);
            var changed = new ManualResetEvent(false);
            resource.PropertyChanged += (sender, e) => { if (e.PropertyName == "ImageFile48") changed.Set(); };

            resource.LazyGetIcons();

            Assert.True(changed.WaitOne(TimeSpan.FromSeconds(10)));
            AssertImage(resource.ImageFile48, 48);
        }

        [Fact]
        public void MergeTakesTheNewerIcons()
        {
            string rid = NewRid();
            var newer = new ProviderResource(rid, Details.Icon32);
            newer.GetDetailsFromNetworkIfNecessary(Details.Icon48, false);
            var older = new ProviderResource(rid, Details.None);
            string changed = null;
            older.PropertyChanged += (sender, e) => changed += e.PropertyName + ";";

            older.MergeFromNewerVersion(newer);

            Assert.Equal(newer.ImageFile48, older.ImageFile48);
            Assert.Equal(newer.ImageFile32, older.ImageFile32);
            Assert.Equal("ImageFile32;ImageFile48;", changed);
        }

        [Fact]
        public void DbDumpChildWritesTheImageFiles()
        {
            var resource = new ProviderResource(NewRid(), Details.Icon32);
            resource.GetDetailsFromNetworkIfNecessary(Details.Icon32, false);
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Db"));

            resource.DbDumpChild(doc.DocumentElement, "");

            XmlElement child = (XmlElement)doc.DocumentElement.SelectSingleNode("ResourceBase2");
            Assert.Equal(resource.RID, child.GetAttribute("RID"));
            Assert.Equal(resource.ImageFile32, child.SelectSingleNode("Images/Img32").InnerText);
        }
    }
}
