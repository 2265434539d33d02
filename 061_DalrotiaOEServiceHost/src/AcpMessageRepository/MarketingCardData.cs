/*
 * Data contract that turns an app resource into a marketing card with lowercase serialized member
 * names. The constructor copies name, image, descriptions and privacy policy unchanged. It maps
 * each feature to a title and description pair and keeps only the image source of each screenshot.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [DataContract(Name = "marketing-cards")]
    public class MarketingCardData
    {
        public MarketingCardData(Acp.Resources.ConnectServices.App.AppResource appResource)
        {
            this.Name = appResource.Name;
            this.ImageUrl = appResource.ImageUrl;
            this.ShortDescription = appResource.ShortDescription;
            this.LongDescription = appResource.LongDescription;
            this.PrivacyPolicy = appResource.PrivacyPolicy;

            // Features and Screenshots are always created, so they serialize as empty lists when
            // the source has none, while Os and Browsers stay null when the platform data is
            // missing.
            this.Features = new List<Feature>();
            if(appResource.Features != null)
            {
                foreach(var af in appResource.Features)
                {
                    this.Features.Add(new Feature(af));
                }
            }

            this.Screenshots = new List<string>();
            if(appResource.Screenshots != null)
            {
                foreach(var af in appResource.Screenshots)
                {
                    this.Screenshots.Add(af.ImageSource);
                }
            }
            
            if(appResource.Platforms?.Os != null)
            {
                // New lists are built from the platform arrays, so later changes to the card's
                // lists do not reach the app resource, and changes to the resource do not reach
                // the card.
                this.Os = new List<string>(appResource.Platforms.Os);
            }

            if(appResource.Platforms?.Browsers != null)
            {
                this.Browsers = new List<string>(appResource.Platforms.Browsers);
            }
        }

        [DataContract]
        public class Feature
        {
            /// <summary>
            /// Only the title and description of a feature are carried over.
            /// </summary>
            public Feature(Acp.Resources.ConnectServices.App.AppResource.OeFeature oeFeature)
            {
                this.Title = oeFeature.Title;
                this.Description = oeFeature.Description;
            }

            [DataMember(Name = "title")]
            public string Title { get; set; }

            [DataMember(Name = "description")]
            public string Description { get; set; }
        }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "imageUrl")]
        public string ImageUrl { get; set; }

        [DataMember(Name = "shortDescription")]
        public string ShortDescription { get; set; }

        [DataMember(Name = "privacyPolicy")]
        public string PrivacyPolicy { get; set; }

        [DataMember(Name = "longDescription")]
        public string LongDescription { get; set; }

        [DataMember(Name = "screenshots")]
        public List<string> Screenshots { get; set; }

        [DataMember(Name = "features")]
        public List<Feature> Features { get; set; }

        [DataMember(Name = "os")]
        public List<string> Os { get; set; }

        [DataMember(Name = "browsers")]
        public List<string> Browsers { get; set; }
    }
}
