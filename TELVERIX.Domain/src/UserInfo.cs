namespace TELVERIX.Domain
{
    /// <summary>
    /// The signed-in Google user.
    /// </summary>
    public class UserInfo : IdModel
    {
        /// <summary>
        /// No property is initialised, so any of these may be null.
        /// </summary>
        public string Name { get; set; }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }

        public string Picture { get; set; }

        public string Gender { get; set; }

        public string Locale { get; set; }
    }
}
