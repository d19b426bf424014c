/*
 * Plain data holder for a file's contents, checksum, label and match flag.
 */
namespace Records
{
    class FileRecord
    {
        public string Contents;
        public string Checksum;
        public string Label;
        public bool IsMatch;
    }
}
