/*
 * Base for stored records keyed by a string primary key.
 */
namespace TELVERIX.Domain
{
    using System;
    using SQLite;

    public class IdModel
    {
        private string _id;

        [PrimaryKey]
        public string Id
        {
            get
            {
                return this._id;
            }
            set
            {
                // Assigning null or empty stores a new GUID as 32 hex digits without hyphens, so
                // such a record still gets a key.
                if (string.IsNullOrEmpty(value))
                {
                    this._id = Guid.NewGuid().ToString("N");
                }
                else
                {
                    this._id = value;
                }
            }
        }
    }
}
