namespace TELVERIX.Domain
{
    using System;

    /// <summary>
    /// Fields shared by the YouTube resources the app stores: title, description, publication date
    /// and the three thumbnail sizes.
    /// </summary>
    public class BasicModelBase : IdModel
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public DateTime PublishedAt { get; set; }

        public string ThumbnailDefault { get; set; }

        public string ThumbnailMedium { get; set; }

        public string ThumbnailHigh { get; set; }
    }
}
