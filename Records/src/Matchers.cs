using System;
using System.Linq;

namespace Records
{
    public partial class MainForm4
    {
        // Client records "id$name$type$folder" and file records "host$path", found by host.
        private sealed class PartMatcher
        {
            public string Prefix;
            public bool MatchesFirstPart(string record) => record.Split('$')[0] == Prefix;
            public bool MatchesSecondPart(string record) => record.Split('$').ElementAtOrDefault(1) == Prefix;
        }

        private sealed class DualTokenMatcher
        {
            public string RequiredFirst;
            public string RequiredSecond;
            public bool ContainsRequiredTokens(string record) => record.IndexOf(RequiredFirst) >= 0 && record.IndexOf(RequiredSecond) >= 0;
        }

        private sealed class IndexedValueMatcher
        {
            public int FirstIndex;
            public int SecondIndex;
            public string FirstValue;
            public string SecondValue;
            public bool MatchesIndexedValues(string line)
            {
                string[] fields = line.Split('$');
                return fields.ElementAtOrDefault(FirstIndex) == FirstValue && fields.ElementAtOrDefault(SecondIndex) == SecondValue;
            }
        }

        private sealed class FileNameRanker
        {
            public string Expected;
            public bool IsNotExpected(string text) => text != Expected;
        }

        private sealed class ExcludedFilter
        {
            public string Excluded;
            public bool IsNotExcluded(string text) => text != Excluded;
        }

        // The filters below pick the rows (Column03) or items (IpAddress) of one module name.
        private sealed class TagEntry
        {
            public string Target;
            public bool MatchesTarget(DelimitedRow row) => row.Column03 == Target;
        }

        private sealed class DualKeyMatcher
        {
            public string Key;
            public bool MatchesOKey(DelimitedRow row) => row.Column03 == Key;
            public bool MatchesNKey(TagItem item) => item.IpAddress() == Key;
        }

        // Only scaled rows (Column12 true) get the scaling nodes AppendWriteNodes writes.
        private sealed class NonDefaultNameFilter
        {
            public string Name;
            public bool IsNonDefaultName(DelimitedRow row) => row.Column03 == Name && string.Equals(row.Column12?.Trim(), bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        private sealed class ReadRowBuilder
        {
            public string Value;
            public bool MatchesValue(DelimitedRow row) => row.Column03 == Value;
        }

        private sealed class BitRowBuilder
        {
            public string Label;
            public bool IsNonDefaultLabel(DelimitedRow row) => row.Column03 == Label;
        }

        private sealed class IdentifierFilter
        {
            public string Identifier;
            public bool MatchesIdentifier(TagItem item) => item.IpAddress() == Identifier;
        }

        // Notes are numbered in their a() column.
        private sealed class AddressLookup
        {
            public int ExpectedNumber;
            public bool MatchesNumber(Note note) => int.TryParse(note.a(), out int number) && number == ExpectedNumber;
        }

        private sealed class FunctionFilter
        {
            public string Mode;
            public bool MatchesMode(DelimitedRow row) => row.Column03 == Mode;
        }

        private sealed class CodeFilter2
        {
            public string Section;
            public bool MatchesSection(DelimitedRow row) => row.Column03 == Section;
        }

        private sealed class PathFilter
        {
            public string Path;
            public bool MatchesPath(DelimitedRow row) => row.Column03 == Path;
        }

        private sealed class PointFilter
        {
            public string Reference;
            public bool IsNonDefaultReference(DelimitedRow row) => row.Column03 == Reference;
        }

        private sealed class DetailFilter
        {
            public string Source;
            public bool MatchesSource(DelimitedRow row) => row.Column03 == Source;
        }
    }
}
