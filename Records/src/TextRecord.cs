/*
 * Holds a text item's title, int code, summary, description, label, tag and notes as plain
 * properties, each reading and writing its own private field without checks.
 */
namespace Records
{
    /// <summary>
    /// 文字資料。
    /// </summary>
    public class TextRecord
    {
        private string title;

        /// <summary>
        /// Code defaults to 0 and the string fields to null until set; setters store values
        /// unchanged, including null and empty strings.
        /// </summary>
        private int code;

        private string summary;

        private string description;

        private string label;

        private string tag;

        private string notes;

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public int Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Summary
        {
            get { return summary; }
            set { summary = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }
    }
}
