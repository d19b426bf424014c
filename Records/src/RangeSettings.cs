/*
 * Holds integer Start, End and Step plus a list of numbers and a list of names as plain
 * properties; nothing here checks the values or derives the lists from the range.
 */
namespace Records
{
    /// <summary>
    /// 範圍設定。
    /// </summary>
    public class RangeSettings
    {
        private int start;

        private int end;

        private int step;

        public int Start
        {
            get { return start; }
            set { start = value; }
        }

        public int End
        {
            get { return end; }
            set { end = value; }
        }

        public int Step
        {
            get { return step; }
            set { step = value; }
        }

        /// <summary>
        /// Both lists start empty rather than null, and the getters return the live lists, so a
        /// caller's Add changes this object.
        /// </summary>
        private System.Collections.Generic.List<int> numbers = new System.Collections.Generic.List<int>();

        public System.Collections.Generic.List<int> Numbers
        {
            get { return numbers; }
            set { numbers = value; }
        }

        private System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();

        public System.Collections.Generic.List<string> Names
        {
            get { return names; }
            set { names = value; }
        }
    }
}
