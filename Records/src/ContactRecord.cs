/*
 * Holds one contact's details as mutable properties: an int rank plus name, alias, email, phone,
 * address parts, website, biography and avatar strings. Each property reads and writes its own
 * private field, with no checks or derived values.
 */
namespace Records
{
    /// <summary>
    /// 聯絡資料。
    /// </summary>
    public class ContactRecord
    {
        /// <summary>
        /// Defaults to 0 until set, and the setter accepts any int, including negatives, because
        /// nothing here orders or compares records by rank.
        /// </summary>
        private int rank;

        /// <summary>
        /// Each string field starts as null, and each setter stores the given value unchanged, so
        /// null, empty and whitespace-only values all survive; readers must handle null for any
        /// field that was never assigned.
        /// </summary>
        private string name;

        private string alias;

        private string email;

        private string phone;

        private string street;

        private string region;

        private string city;

        private string postal;

        private string country;

        private string website;

        private string biography;

        private string avatar;

        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        public string Phone
        {
            get { return phone; }
            set { phone = value; }
        }

        public string Street
        {
            get { return street; }
            set { street = value; }
        }

        public string Region
        {
            get { return region; }
            set { region = value; }
        }

        public string City
        {
            get { return city; }
            set { city = value; }
        }

        public string Postal
        {
            get { return postal; }
            set { postal = value; }
        }

        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        public string Website
        {
            get { return website; }
            set { website = value; }
        }

        public string Biography
        {
            get { return biography; }
            set { biography = value; }
        }

        public string Avatar
        {
            get { return avatar; }
            set { avatar = value; }
        }
    }
}
