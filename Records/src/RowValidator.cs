/*
 * Validates a list of DelimitedRow items and reports only pass or fail per rule, not which rows
 * failed. One rule allows a non-blank Column04 key only once among rows sharing a Column03 value.
 * Another bars a Column05 kind of "tna" from having a plus direction in Column06, and in its
 * broader form bars other kinds from having a max direction. A third bars two rows in one Column03
 * group from sharing both a trimmed Column06 and a trimmed Column08. RunChecks and RunStrictChecks
 * each run three of these rules and return the results together; the class has no fields, so an
 * empty list passes every check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Records
{
    public class RowValidator
    {
        /// <summary>
        /// Results come back in a fixed order: key uniqueness, direction flags, then nested
        /// uniqueness. The flag slot uses CheckStatusRows, which tests both the plus rule and the
        /// max rule.
        /// </summary>
        public (bool, bool, bool) RunChecks(List<DelimitedRow> rows)
        {
            bool codesOk = CheckUniqueCodes(rows);
            bool flagsOk = CheckStatusRows(rows);
            bool nestedOk = CheckNestedUniqueCodes(rows);

            return (codesOk, flagsOk, nestedOk);
        }

        /// <summary>
        /// Same tuple order as RunChecks, but the flag slot comes from CheckNoSkipFlags, which
        /// tests only the tna/plus rule, so a non-tna row with a max direction passes here yet
        /// fails in RunChecks.
        /// </summary>
        public (bool, bool, bool) RunStrictChecks(List<DelimitedRow> rows)
        {
            bool codesOk = CheckDuplicateKeys(rows);
            bool flagsOk = CheckNoSkipFlags(rows);
            bool nestedOk = CheckNestedDuplicates(rows);

            return (codesOk, flagsOk, nestedOk);
        }

        /// <summary>
        /// Groups rows by Column03, where a null value forms its own group, then collects the
        /// Column02 values seen for each Column04 key. Any key with two or more entries fails the
        /// check. Keys are compared exactly, without trimming or case folding, so "A" and "A " are
        /// different keys. Example: two rows with Column03 "p" and Column04 "K" give false, while
        /// the same key under Column03 "p" and "q" passes.
        /// </summary>
        public bool CheckDuplicateKeys(List<DelimitedRow> rows)
        {
            bool result = true;

            var pathGroups = from item in rows
                             group item by item.Column03 into grouped
                             select grouped;

            foreach (var pathGroup in pathGroups)
            {
                // A new dictionary for each group, so duplicates are only detected within one
                // Column03 value.
                Dictionary<string, List<int>> keyIndexes = new Dictionary<string, List<int>>();

                foreach (DelimitedRow row in pathGroup)
                {
                    // Blank or whitespace-only keys are skipped and never count as duplicates.
                    if (!string.IsNullOrWhiteSpace(row.Column04))
                    {
                        if (!keyIndexes.ContainsKey(row.Column04))
                        {
                            keyIndexes[row.Column04] = new List<int>();
                        }
                        keyIndexes[row.Column04].Add(row.Column02);
                    }
                }
                foreach (var entry in keyIndexes)
                {
                    // The loop does not stop at the first failure; the result can only move from
                    // true to false.
                    if (entry.Value.Count > 1)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the same grouping and duplicate-key rule as CheckDuplicateKeys, so both return
        /// the same value for any input.
        /// </summary>
        public bool CheckUniqueCodes(List<DelimitedRow> rows)
        {
            bool result = true;

            var pathGroups = from item in rows
                             group item by item.Column03 into grouped
                             select grouped;

            foreach (var pathGroup in pathGroups)
            {
                Dictionary<string, List<int>> keyIndexes = new Dictionary<string, List<int>>();

                foreach (DelimitedRow row in pathGroup)
                {
                    if (!string.IsNullOrWhiteSpace(row.Column04))
                    {
                        if (!keyIndexes.ContainsKey(row.Column04))
                        {
                            keyIndexes[row.Column04] = new List<int>();
                        }
                        keyIndexes[row.Column04].Add(row.Column02);
                    }
                }
                foreach (var entry in keyIndexes)
                {
                    if (entry.Value.Count > 1)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fails when any row whose trimmed Column05 equals "tna", ignoring case, has a trimmed
        /// Column06 of "right_plus" or "left_plus". The direction comparison is case-sensitive, so
        /// "Left_Plus" passes. Rows with a blank Column05 are ignored.
        /// </summary>
        public bool CheckNoSkipFlags(List<DelimitedRow> rows)
        {
            bool result = true;

            foreach (DelimitedRow row in rows)
            {
                if (!string.IsNullOrWhiteSpace(row.Column05))
                {
                    string kind = row.Column05.Trim();
                    // A null Column06 becomes an empty string, which matches no direction.
                    string direction = row.Column06?.Trim() ?? string.Empty;

                    if (kind.Equals("tna", StringComparison.OrdinalIgnoreCase))
                    {
                        if (direction == "right_plus" || direction == "left_plus")
                        {
                            result = false;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Extends the CheckNoSkipFlags rule: besides the tna/plus ban, any non-blank kind other
        /// than "tna" may not have "right_max" or "left_max". Example: kind "abc" with direction "
        /// left_max " trims to "left_max" and fails, while kind "TNA" with "left_max" passes.
        /// </summary>
        public bool CheckStatusRows(List<DelimitedRow> rows)
        {
            bool result = true;

            foreach (DelimitedRow row in rows)
            {
                if (!string.IsNullOrWhiteSpace(row.Column05))
                {
                    string kind = row.Column05.Trim();
                    string direction = row.Column06?.Trim() ?? string.Empty;

                    if (kind.Equals("tna", StringComparison.OrdinalIgnoreCase))
                    {
                        if (direction == "right_plus" || direction == "left_plus")
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        if (direction == "right_max" || direction == "left_max")
                        {
                            result = false;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Groups rows three times: by Column03, then by trimmed Column06, then by trimmed
        /// Column08; any innermost group with more than one row fails the check. Rows with a blank
        /// Column06 or Column08 are dropped at that level and so never collide. Example: two rows
        /// with Column03 "p", Column06 "left_plus " and "left_plus", and Column08 "v" fall into one
        /// group after trimming and give false.
        /// </summary>
        public bool CheckNestedDuplicates(List<DelimitedRow> rows)
        {
            bool result = true;

            var pathGroups = from item in rows
                             group item by item.Column03 into grouped
                             select grouped;

            foreach (var pathGroup in pathGroups)
            {
                // The where clause runs before grouping, so Trim is never called on a null value.
                var locationGroups = from item in pathGroup
                                     where !string.IsNullOrWhiteSpace(item.Column06)
                                     group item by item.Column06.Trim() into grouped
                                     select grouped;

                foreach (var locationGroup in locationGroups)
                {
                    var variableGroups = from item in locationGroup
                                         where !string.IsNullOrWhiteSpace(item.Column08)
                                         group item by item.Column08.Trim() into grouped
                                         select grouped;

                    foreach (var variableGroup in variableGroups)
                    {
                        if (variableGroup.Count() > 1) // 如果有多個項目
                        {
                            // 如果有需要處理的項目，且不符合要求，則標記為 false
                            result = false;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same nested grouping and rule as CheckNestedDuplicates, so both give the same
        /// result for any input.
        /// </summary>
        public bool CheckNestedUniqueCodes(List<DelimitedRow> rows)
        {
            bool result = true;

            var pathGroups = from item in rows
                             group item by item.Column03 into grouped
                             select grouped;

            foreach (var pathGroup in pathGroups)
            {
                var locationGroups = from item in pathGroup
                                     where !string.IsNullOrWhiteSpace(item.Column06)
                                     group item by item.Column06.Trim() into grouped
                                     select grouped;

                foreach (var locationGroup in locationGroups)
                {
                    var variableGroups = from item in locationGroup
                                         where !string.IsNullOrWhiteSpace(item.Column08)
                                         group item by item.Column08.Trim() into grouped
                                         select grouped;

                    foreach (var variableGroup in variableGroups)
                    {
                        if (variableGroup.Count() > 1) // 如果有多個項目
                        {
                            // 如果有需要處理的項目，且不符合要求，則標記為 false
                            result = false;
                        }
                    }
                }
            }

            return result;
        }
    }
}
