namespace TELVERIX.DataAccess
{
    // C'est une representation des donnees JSON de l'objet ID
    class ComplexIdDto
    {
        /// <summary>
        /// The Kind value selects which of VideoId or ChannelId is filled in.
        /// </summary>
        public string Kind { get; set; }
        public string VideoId { get; set; }
        public string ChannelId { get; set; }
    }
}
