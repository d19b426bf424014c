/*
 * Turns replies from a network device discovery into rows of a WinForms results grid and lets the
 * user act on and export those rows. ParseDiscoveryReply and ParseDeviceFields map a '$'-separated
 * reply onto a fixed tuple, and AddOrUpdateDevice compares the new device against existing rows,
 * appends it and marks rows that share fields through FlagConflict and HighlightConflict.
 * StartScan starts worker threads, and WaitForScanCompletion spins until hostList and
 * CompletedCount agree, then on the UI thread fills the status column and opens the
 * pending-records dialog, whose answer can lead to a workbook or CSV export on an STA thread. The
 * needsSync flag set by CompleteScan gates both double-click opening and export, and dialogPending
 * switches the export to a wider column layout. Also here are the checkbox select-all handlers,
 * timers, DPI scaling and a license read through a hardware key SDK.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Resources;
using Microsoft.CSharp.RuntimeBinder;
using NPOI.HPSF;
using NPOI.HSSF.Util;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.UserModel.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using SecurityLibrary;
using System.Runtime.CompilerServices;


using App.Strings;
using EZ_UAQ_Utility_Framework4_7.Properties;
using UsageTimerLibrary;
using IxreRex;


namespace Records
{
    public partial class MainForm4 : Form
    {
        public List<string> ParseDiscoveryReply(string ba, EndPoint bb, int bc)
        {
            List<string> array = new List<string>();
            // Only the first '$' field is tested, by substring search, and the reply is split
            // again for each of the four tests.
            bool flag = ba.Split(new char[] { '$' })[0].IndexOf(StringTable.LookupString388()) >= 0 || ba.Split(new char[] { '$' })[0].IndexOf(StringTable.LookupString392()) >= 0 || ba.Split(new char[] { '$' })[0].IndexOf(StringTable.LookupString396()) >= 0 || ba.Split(new char[] { '$' })[0].IndexOf(StringTable.LookupString400()) >= 0;
            if (flag)
            {
                long num = (long)(Environment.TickCount - bc);
                string text = bb.ToString().Split(new char[] { ':' })[0];
                foreach (string text2 in ba.Split(new char[] { '$' }))
                {
                    array.Add(text2);
                }
                array.Add(text);
                array.Add(num.ToString());
            }
            return array;
        }

        /// <summary>
        /// Replaces each occurrence of LookupString7 with LookupString23, then maps a result equal
        /// to LookupString23 or LookupString613 to LookupString613; any other result is returned as
        /// it is.
        /// </summary>
        private string NormalizeSuffix(string ba)
        {
            ba = ba.Replace(StringTable.LookupString7(), StringTable.LookupString23());
            string text = StringTable.LookupString23();
            bool flag = ba == StringTable.LookupString23() || ba == StringTable.LookupString613();
            if (flag)
            {
                text = StringTable.LookupString613();
            }
            else
            {
                text = ba;
            }
            return text;
        }

        /// <summary>
        /// Maps LookupString614 to LookupString615 and LookupString616 to LookupString12; any other
        /// input is returned unchanged.
        /// </summary>
        private string NormalizeMode(string ba)
        {
            string text = StringTable.LookupString23();
            bool flag = ba == StringTable.LookupString614();
            if (flag)
            {
                text = StringTable.LookupString615();
            }
            else
            {
                bool flag2 = ba == StringTable.LookupString616();
                if (flag2)
                {
                    text = StringTable.LookupString12();
                }
                else
                {
                    text = ba;
                }
            }
            return text;
        }

        /// <summary>
        /// Chooses a layout from the list length and returns a tuple whose Item3 is the address
        /// checked by IsValidAddress, Item5 joins a field with LookupString290 and the normalized
        /// suffix, Item6 is the last field used, Item7 the mode and Rest.Item1 a marker set to
        /// LookupString617 when the address is invalid. When the list comes from
        /// ParseDiscoveryReply its last two entries are the host and the elapsed ticks, so Item5
        /// carries the host and Item6 the time. Fields not set keep the LookupString23 value.
        /// </summary>
        public ValueTuple<string, string, string, string, string, string, string, ValueTuple<string>> ParseDeviceFields(List<string> ba)
        {
            string text = StringTable.LookupString23();
            string text2 = StringTable.LookupString23();
            string text3 = StringTable.LookupString23();
            string text4 = StringTable.LookupString23();
            string text5 = StringTable.LookupString23();
            string text6 = StringTable.LookupString23();
            string text7 = StringTable.LookupString23();
            string text8 = StringTable.LookupString23();
            string text9 = StringTable.LookupString23();
            // Eight or more entries: entry 4 is the suffix and entry 5 the mode, and entries after
            // the eighth are ignored.
            bool flag = ba.Count<string>() >= 8;
            if (flag)
            {
                text = ba[0];
                text2 = ba[1];
                text3 = ba[2];
                text4 = ba[3];
                text7 = this.NormalizeSuffix(ba[4]);
                text9 = this.NormalizeMode(ba[5]);
                text5 = ba[6] + StringTable.LookupString290() + text7;
                text8 = ba[7];
                bool flag2 = this.IsValidAddress(text3);
                if (!flag2)
                {
                    text6 = StringTable.LookupString617();
                }
            }
            else
            {
                // Seven entries: there is no mode field, so the mode defaults to LookupString12,
                // the same value NormalizeMode gives for LookupString616.
                bool flag3 = ba.Count<string>() == 7;
                if (flag3)
                {
                    text = ba[0];
                    text2 = ba[1];
                    text3 = ba[2];
                    text4 = ba[3];
                    text7 = this.NormalizeSuffix(ba[4]);
                    text5 = ba[5] + StringTable.LookupString290() + text7;
                    text8 = ba[6];
                    text9 = StringTable.LookupString12();
                    bool flag4 = this.IsValidAddress(text3);
                    if (!flag4)
                    {
                        text6 = StringTable.LookupString617();
                    }
                }
                else
                {
                    // Six entries: no suffix field, so the suffix is what NormalizeSuffix makes of
                    // the LookupString23 value.
                    bool flag5 = ba.Count<string>() == 6;
                    if (flag5)
                    {
                        text7 = this.NormalizeSuffix(StringTable.LookupString23());
                        text = ba[0];
                        text2 = ba[1];
                        text3 = ba[2];
                        text4 = ba[3];
                        text5 = ba[4] + StringTable.LookupString290() + text7;
                        text8 = ba[5];
                        text9 = StringTable.LookupString12();
                        bool flag6 = this.IsValidAddress(text3);
                        if (!flag6)
                        {
                            text6 = StringTable.LookupString617();
                        }
                    }
                    else
                    {
                        // Fewer than six entries: Item4, the mode and the marker keep their
                        // defaults and the address is not checked. With five entries Item2 is
                        // ba[1], Item3 ba[2], Item5 is built from ba[3] and Item6 is ba[4]; with
                        // three, Item2 repeats ba[0] and Item3 stays default. A list of zero or
                        // one entries makes ba[num - 2] throw ArgumentOutOfRangeException.
                        int num = ba.Count<string>();
                        text7 = this.NormalizeSuffix(StringTable.LookupString23());
                        text = ba[0];
                        text2 = ((num > 3) ? ba[1] : ba[0]);
                        text3 = ((num > 4) ? ba[2] : StringTable.LookupString23());
                        text5 = ba[num - 2] + StringTable.LookupString290() + text7;
                        text8 = ba[num - 1];
                    }
                }
            }
            return new ValueTuple<string, string, string, string, string, string, string, ValueTuple<string>>(text, text2, text3, text4, text5, text8, text9, new ValueTuple<string>(text6));
        }

        /// <summary>
        /// Adds the parsed device as a new grid row unless some row already has the same name,
        /// third-column value and address. Rows that share only the third-column value, only the
        /// address, or both but not the name are collected with their own flags and are highlighted
        /// after the new row is added; the new row gets the combined flags. A sheet item is added
        /// only when no compared row had the same name.
        /// </summary>
        public void AddOrUpdateDevice(List<string> ba)
        {
            try
            {
                string text = StringTable.LookupString23();
                bool flag = false;
                bool flag2 = false;
                // flag3 stays true until a compared row has the same name; it decides whether
                // AddSheetItem runs.
                bool flag3 = true;
                // Each entry holds a matching row's index, whether its third column matched,
                // whether its address matched, and that row's address.
                List<Tuple<int, bool, bool, string>> list = new List<Tuple<int, bool, bool, string>>();
                ValueTuple<string, string, string, string, string, string, string, ValueTuple<string>> valueTuple = this.ParseDeviceFields(ba);
                string text2 = valueTuple.Item1;
                string text3 = valueTuple.Item2;
                string text4 = valueTuple.Item3;
                string text5 = valueTuple.Item4;
                string text6 = valueTuple.Item5;
                // Item7 (mode) and Item6 (last field) are read crosswise so that the argument
                // order of AddDeviceRow below puts the mode in the sixth column and the last field
                // in the seventh.
                string text7 = valueTuple.Item7;
                string text8 = valueTuple.Item6;
                string text9 = valueTuple.Rest.Item1;
                int num = 0;
                for (int i = 0; i < this.ResultsGrid.RowCount; i++)
                {
                    // Any row count other than one runs the comparison; a grid of exactly one row
                    // goes straight to the add further down with index 0.
                    if (this.ResultsGrid.RowCount != 1)
                    {
                        string text10 = this.ResultsGrid.Rows[i].Cells[this.addressColumn].Value.ToString();
                        // The name is compared with the name column, Item5 with the third column
                        // and Item3 with the address column, the same columns AddDeviceRow writes
                        // them to.
                        bool flag4 = text2.Equals(this.ResultsGrid.Rows[i].Cells[this.nameColumnIndex].Value);
                        bool flag5 = text6.Equals(this.ResultsGrid.Rows[i].Cells[this.thirdColumnIndex].Value);
                        bool flag6 = text4.Equals(text10);
                        // An exact match on all three fields ends the loop with nothing added or
                        // flagged.
                        if (flag4 && flag5 && flag6)
                        {
                            break;
                        }
                        if (flag4)
                        {
                            flag3 = false;
                        }
                        if (flag5 && !flag6)
                        {
                            flag = true;
                            list.Add(Tuple.Create<int, bool, bool, string>(i, true, false, text10));
                        }
                        else if (!flag5 && flag6)
                        {
                            flag2 = true;
                            list.Add(Tuple.Create<int, bool, bool, string>(i, false, true, text10));
                            // Only an address-only match records its address here, and the last
                            // such row wins; it is passed for the new row's own flag below.
                            text = text10;
                        }
                        else if (flag6 && flag5)
                        {
                            flag = true;
                            flag2 = true;
                            list.Add(Tuple.Create<int, bool, bool, string>(i, true, true, text10));
                        }
                        // num counts compared rows; once it reaches RowCount - 1 the last grid row
                        // is never compared and the new row goes in at index num. With RowCount 3,
                        // rows 0 and 1 are compared and the device is added at index 2.
                        num++;
                        if (num != this.ResultsGrid.RowCount - 1)
                        {
                            continue;
                        }
                        this.AddDeviceRow(text2, text3, text6, text4, text5, text8, text9, text7, num);
                        if (flag || flag2)
                        {
                            foreach (Tuple<int, bool, bool, string> tuple in list)
                            {
                                // Each collected row is flagged with its own flags, its own
                                // address and the new address.
                                this.FlagConflict(tuple.Item2, tuple.Item3, tuple.Item4, text4, tuple.Item1);
                            }
                            this.FlagConflict(flag, flag2, text, text4, num);
                        }
                        if (flag3)
                        {
                            // Only the first space-separated word of the name is used as the sheet
                            // item, while the grid row keeps the full name.
                            string[] array = text2.Split(new char[] { ' ' });
                            if (array.Length > 1)
                            {
                                text2 = array[0];
                            }
                            this.AddSheetItem(text2);
                        }
                        list.Clear();
                        break;
                    }
                    // Single-row path: here the grid row itself also gets the shortened name.
                    string[] array2 = text2.Split(new char[] { ' ' });
                    if (array2.Length > 1)
                    {
                        text2 = array2[0];
                    }
                    this.AddDeviceRow(text2, text3, text6, text4, text5, text8, text9, text7, i);
                    this.AddSheetItem(text2);
                    this.ResultsGrid.ClearSelection();
                    break;
                }
            }
            catch (Exception exception)
            {
                // Any failure while parsing or reading the grid is logged by its message, and the
                // device is not added.
                this.LogError(exception.Message);
            }
        }

        /// <summary>
        /// Sets needsSync, which OnCellMouseDoubleClick and both export methods require, and
        /// returns the grid to an editable state with no new-row line.
        /// </summary>
        public void CompleteScan()
        {
            this.needsSync = true;
            this.ResultsGrid.Enabled = true;
            this.ResultsGrid.AllowUserToAddRows = false;
            this.WaitingLabel.Visible = false;
            this.StatusLabel.Visible = false;
        }

        /// <summary>
        /// Appends an empty row and fills the cells of row bi, so the caller must pass the index of
        /// the row just added. The sixth column gets bh (the mode), the seventh gets bf with
        /// LookupString618 appended, and the eighth gets bg, which is the status column
        /// HighlightConflict appends to. Each argument but bf is converted with ToString, so a null
        /// there throws.
        /// </summary>
        public void AddDeviceRow(string ba, string bb, string bc, string bd, string be, string bf, string bg, string bh, int bi)
        {
            this.ResultsGrid.Rows.Add();
            this.ResultsGrid[this.nameColumnIndex, bi].Value = ba.ToString();
            this.ResultsGrid[this.secondColumnIndex, bi].Value = bb.ToString();
            this.ResultsGrid[this.thirdColumnIndex, bi].Value = bc.ToString();
            this.ResultsGrid[this.addressColumn, bi].Value = bd.ToString();
            this.ResultsGrid[this.fifthColumnIndex, bi].Value = be.ToString();
            this.ResultsGrid[this.sixthColumnIndex, bi].Value = bh.ToString();
            this.ResultsGrid[this.seventhColumnIndex, bi].Value = bf + StringTable.LookupString618();
            this.ResultsGrid[this.eighthColumnIndex, bi].Value = bg.ToString();
        }

        /// <summary>
        /// Reduces the two match flags to one case for HighlightConflict: both, third column only,
        /// or address only. The address-only case is passed on only when neither address is null,
        /// and HighlightConflict also requires both to differ from the LookupString23 value.
        /// </summary>
        public void FlagConflict(bool ba, bool bb, string bc, string bd, int be)
        {
            bool flag = false;
            bool flag2 = false;
            bool flag3 = ba && bb;
            if (flag3)
            {
                flag = true;
                flag2 = true;
                this.HighlightConflict(flag, flag2, be, bc, bd);
            }
            else
            {
                bool flag4 = ba;
                if (flag4)
                {
                    flag = true;
                    this.HighlightConflict(flag, flag2, be, bc, bd);
                }
                else
                {
                    bool flag5 = bb && bc != null && bd != null;
                    if (flag5)
                    {
                        flag2 = true;
                        this.HighlightConflict(flag, flag2, be, bc, bd);
                    }
                }
            }
        }

        /// <summary>
        /// Marks row bc for one of three cases: both matches (caption06, whole row red), third
        /// column only (caption07, chocolate status text, dark orange third cell) or address only
        /// (caption08, red status text and red address cell). The status cell is the eighth column,
        /// written by AddDeviceRow.
        /// </summary>
        public void HighlightConflict(bool ba, bool bb, int bc, string bd, string be)
        {
            object value = this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Value;
            // value is typed object, so this is a reference comparison with the LookupString23
            // string, not a comparison of text.
            bool flag = value != null && value != (object)StringTable.LookupString23();
            if (flag)
            {
                bool flag2 = ba && bb;
                if (flag2)
                {
                    // With text already in the status cell, the style is applied and the caption
                    // appended after LookupString619 only when that caption is already one of the
                    // '&'-separated parts.
                    bool flag3 = System.Array.Exists<string>(value.ToString().Split(new char[] { '&' }), (string bf) => bf == this.caption06);
                    if (flag3)
                    {
                        this.ResultsGrid.Rows[bc].DefaultCellStyle.ForeColor = Color.Red;
                        this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Value = ((value != null) ? value.ToString() : null) + StringTable.LookupString619() + this.caption06;
                    }
                }
                else
                {
                    bool flag4 = ba;
                    if (flag4)
                    {
                        bool flag5 = System.Array.Exists<string>(value.ToString().Split(new char[] { '&' }), (string bf) => bf == this.caption07);
                        if (flag5)
                        {
                            this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Style.ForeColor = Color.Chocolate;
                            this.ResultsGrid.Rows[bc].Cells[this.thirdColumnIndex].Style.BackColor = Color.DarkOrange;
                            this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Value = ((value != null) ? value.ToString() : null) + StringTable.LookupString619() + this.caption07;
                        }
                    }
                    else
                    {
                        bool flag6 = bb && bd != StringTable.LookupString23() && be != StringTable.LookupString23();
                        if (flag6)
                        {
                            bool flag7 = System.Array.Exists<string>(value.ToString().Split(new char[] { '&' }), (string bf) => bf == this.caption08);
                            if (flag7)
                            {
                                this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Style.ForeColor = Color.Red;
                                this.ResultsGrid.Rows[bc].Cells[this.addressColumn].Style.BackColor = Color.Red;
                                this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Value = ((value != null) ? value.ToString() : null) + StringTable.LookupString619() + this.caption08;
                            }
                        }
                    }
                }
            }
            else
            {
                // With an empty status cell, the caption becomes the whole cell value.
                bool flag8 = ba && bb;
                if (flag8)
                {
                    this.ResultsGrid.Rows[bc].DefaultCellStyle.ForeColor = Color.Red;
                    this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Value = this.caption06;
                }
                else
                {
                    bool flag9 = ba;
                    if (flag9)
                    {
                        this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Style.ForeColor = Color.Chocolate;
                        this.ResultsGrid.Rows[bc].Cells[this.thirdColumnIndex].Style.BackColor = Color.DarkOrange;
                        this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Value = this.caption07;
                    }
                    else
                    {
                        bool flag10 = bb && bd != StringTable.LookupString23() && be != StringTable.LookupString23();
                        if (flag10)
                        {
                            this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Style.ForeColor = Color.Red;
                            this.ResultsGrid.Rows[bc].Cells[this.addressColumn].Style.BackColor = Color.Red;
                            this.ResultsGrid.Rows[bc].Cells[this.eighthColumnIndex].Value = this.caption08;
                        }
                    }
                }
            }
        }

        private void OnCellMouseDoubleClick(object ba, DataGridViewCellMouseEventArgs bb)
        {
            string text = StringTable.LookupString620();
            // Opening needs needsSync set, a column other than the checkbox column, and a data row. Cells
            // 3, 1 and 5 are read by fixed index, and a null in any of them throws.
            bool flag = this.needsSync && bb.ColumnIndex >= 1 && bb.ColumnIndex < this.ResultsGrid.ColumnCount && bb.RowIndex >= 0;
            if (flag)
            {
                // A row whose second cell contains LookupString396 opens its fourth cell directly
                // when deviceStore.CompareVersions finds the sixth cell at least LookupString620;
                // otherwise only the host is taken from the fourth cell and joined with
                // LookupString290 and 8000. Other rows open the fourth cell as it is.
                string text2 = this.ResultsGrid.Rows[bb.RowIndex].Cells[3].Value.ToString();
                string text3 = this.ResultsGrid.Rows[bb.RowIndex].Cells[1].Value.ToString();
                string text4 = this.ResultsGrid.Rows[bb.RowIndex].Cells[5].Value.ToString();
                bool flag2 = text3.IndexOf(StringTable.LookupString396()) >= 0;
                if (flag2)
                {
                    bool flag3 = this.deviceStore.CompareVersions(text4, text) >= 1;
                    if (flag3)
                    {
                        this.deviceStore.OpenLink(text2);
                    }
                    else
                    {
                        text2 = this.ExtractHost(text2);
                        // 8000f is a float, and concatenation writes it as "8000".
                        text2 = text2 + StringTable.LookupString290() + 8000f;
                        this.deviceStore.OpenLink(text2);
                    }
                }
                else
                {
                    this.deviceStore.OpenLink(text2);
                }
            }
        }

        private void OnSelectAllChanged(object ba, EventArgs bb)
        {
            // The box clicked last may still be in edit; its edited tick is committed first, so
            // that the writes below are not overruled by it at the next click.
            this.ResultsGrid.EndEdit();
            // Checked ticks every row. Unchecked clears every row only when autoScan is true;
            // OnCellValueChanged sets autoScan false before it unchecks this box, so unticking a
            // single row does not clear the others.
            bool @checked = this.hiddenColumnCheck.Checked;
            if (@checked)
            {
                for (int i = 0; i < this.ResultsGrid.RowCount; i++)
                {
                    this.ResultsGrid[0, i].Value = true;
                }
            }
            else
            {
                bool cy = this.autoScan;
                if (cy)
                {
                    for (int j = 0; j < this.ResultsGrid.RowCount; j++)
                    {
                        this.ResultsGrid[0, j].Value = false;
                    }
                }
            }
            // autoScan is set back to true so that the next direct uncheck of the box clears all
            // rows.
            this.autoScan = true;
        }

        private void OnCellValueChanged(object ba, DataGridViewCellEventArgs bb)
        {
            // Only data rows of the checkbox column (column 0) are handled.
            bool flag = bb.RowIndex >= 0 && bb.ColumnIndex == 0;
            if (flag)
            {
                // The state before the click: the box has already toggled its edited value
                // (Mono does so before CellContentClick), and the writes below set the new state.
                bool flag2 = (bool)this.ResultsGrid.Rows[bb.RowIndex].Cells[bb.ColumnIndex].FormattedValue;
                if (flag2)
                {
                    // Unticking: when any row still shows a tick in its edited value, the clicked
                    // cell is written false and Cx and autoScan are cleared before the header box
                    // is unchecked. When no row is ticked, autoScan keeps its value and the header
                    // change may clear all rows.
                    foreach (object obj in this.ResultsGrid.Rows)
                    {
                        DataGridViewRow dataGridViewRow = (DataGridViewRow)obj;
                        bool flag3 = (bool)dataGridViewRow.Cells[0].EditedFormattedValue;
                        if (flag3)
                        {
                            this.ResultsGrid[bb.ColumnIndex, bb.RowIndex].Value = false;
                            this.Cx = false;
                            this.autoScan = false;
                            break;
                        }
                    }
                    this.hiddenColumnCheck.Checked = false;
                }
                else
                {
                    bool flag4 = true;
                    // Ticking: when some row is still unticked, the clicked cell is written true
                    // and the header stays unchecked. When every row is ticked, the header is
                    // checked and OnSelectAllChanged writes true to each row, this one included.
                    foreach (object obj2 in this.ResultsGrid.Rows)
                    {
                        DataGridViewRow dataGridViewRow2 = (DataGridViewRow)obj2;
                        bool flag5 = !(bool)dataGridViewRow2.Cells[0].EditedFormattedValue;
                        if (flag5)
                        {
                            this.ResultsGrid[bb.ColumnIndex, bb.RowIndex].Value = true;
                            this.Cx = true;
                            flag4 = false;
                            break;
                        }
                    }
                    bool flag6 = flag4;
                    if (flag6)
                    {
                        this.hiddenColumnCheck.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// The argument's text is a key that channelState.ReadValue looks up with configJson and
        /// DialogTarget; both labels are shown until CompleteScan hides them.
        /// </summary>
        public void ShowStatus(object ba)
        {
            this.StatusLabel.Text = StringTable.LookupString23();
            string text = ba.ToString();
            this.StatusLabel.Text = this.channelState.ReadValue(this.configJson, this.DialogTarget, text);
            this.StatusLabel.Visible = true;
            this.WaitingLabel.Visible = true;
        }

        /// <summary>
        /// Delays are in milliseconds: a tip appears after 1 s, stays for 5 s and the next one
        /// waits 0.5 s; ShowAlways shows tips while the form is inactive.
        /// </summary>
        private void InitToolTip()
        {
            this.CZ = new ToolTip();
            this.CZ.AutoPopDelay = 5000;
            this.CZ.InitialDelay = 1000;
            this.CZ.ReshowDelay = 500;
            this.CZ.ShowAlways = true;
        }

        /// <summary>
        /// Starts the usage timer and the one-second refresh timer that watches its remaining time.
        /// </summary>
        private void StartUsageTimer()
        {
            this.usageTimer.Start();
            this.StartRefreshTimer();
        }

        /// <summary>
        /// Returns the start status code of the hardware key SDK.
        /// </summary>
        private int StartLicenseKey()
        {
            return ICPUSBKP3_SDK.ICPKPStart();
        }

        /// <summary>
        /// Returns the text read from the key and whether the key is accepted. Several SDK calls
        /// fill the uint values, and three relations among them, built from the fixed constants,
        /// must hold together with a locally derived number equal to the one reported by the
        /// license call before the result is used. The arithmetic is on uint and wraps modulo 2^32
        /// in the default unchecked context, so a change of type or a checked context changes every
        /// result. When the checks fail, the LookupString23 value and false are returned with no
        /// message.
        /// </summary>
        private ValueTuple<string, bool> ReadLicense()
        {
            string text = StringTable.LookupString23();
            bool flag = false;
            int icpkpGetLic = 0;
            byte[] array = new byte[32];
            char[] array2 = new char[256];
            char[] array3 = new char[256];
            uint num = 0U;
            uint num2 = 0U;
            uint num3 = 0U;
            uint num4 = 0U;
            uint num5 = 0U;
            uint num6 = 0U;
            uint num7 = 0U;
            uint num8 = 0U;
            uint num9 = 6582U;
            uint num10 = 56978U;
            uint num11 = 22563U;
            uint num12 = 1587U;
            uint num13 = 55693U;
            uint num14 = 9751U;
            uint num15 = 3572U;
            uint num16 = 4562U;
            uint num17 = 1123U;
            ICPUSBKP3_SDK.UserFunc01(ref num3, ref num4);
            ICPUSBKP3_SDK.UserFunc10(num3, ref num8, ref num8);
            int num18 = ICPUSBKP3_SDK.UserFunc06(num3, ref num5, ref num6, ref num7);
            num = num3 * num9 + num5 * num10 - num6 * num11 - (num9 / num10 * num11 / num12 + num9);
            icpkpGetLic = ICPUSBKP3_SDK.ICPKPGetLic(array2, array, ref num2);
            bool flag2 = num18 == (int)((num3 + num17) * num17 - num3 + num5) && num6 == (num3 / num15 + num16) * (num5 / num16 - num15) && num7 == num3 + (num5 / num13 * num14 - num14) + (num6 - num14 / num13 + num3 * num13 + num6 * num14) && num == num2;
            if (flag2)
            {
                // A nonzero license status is turned into a message with the SDK's error text and
                // shown; the result stays the default text and false.
                bool flag3 = icpkpGetLic != 0;
                if (flag3)
                {
                    ICPUSBKP3_SDK.ICPKPGetErrMsg(Convert.ToByte(icpkpGetLic), array3);
                    this.cB = StringTable.LookupString621() + icpkpGetLic.ToString() + StringTable.LookupString429() + new string(array3) + StringTable.LookupString213();
                    this.ShowMessage(this.cB, StringTable.LookupString23());
                }
                else
                {
                    // Each of the first four bytes is written in decimal without padding and the
                    // four strings are joined before parsing, so the parsed number depends on each
                    // byte's digit count.
                    bool flag4 = int.Parse(array[0].ToString() + array[1].ToString() + array[2].ToString() + array[3].ToString()) == 210;
                    if (flag4)
                    {
                        flag = true;
                    }
                    // The whole 256-character buffer becomes the string, including any unused
                    // characters at its end.
                    text = new string(array2);
                }
            }
            return new ValueTuple<string, bool>(text, flag);
        }

        private void StartRefreshTimer()
        {
            // Each call adds the tick handler again, so a second call would make each tick run it
            // twice.
            this.refreshTimer.Interval = 1000;
            this.refreshTimer.Tick += this.OnRefreshTimerTick;
            this.refreshTimer.Start();
        }

        private void OnRefreshTimerTick(object ba, EventArgs bb)
        {
            // cb makes the message appear once: it is set before the timer stops and the message
            // shows.
            bool flag = this.usageTimer.GetRemainingTime() == 0L && !this.cb;
            if (flag)
            {
                this.cb = true;
                this.refreshTimer.Stop();
                // ShowTimeZeo is persisted with Save so the setting outlives the process.
                Settings.Default.ShowTimeZeo = true;
                Settings.Default.Save();
                this.ShowMessage(LanguageManager.TranslateWithFallbacks(StringTable.LookupString622(), StringTable.LookupString623(), StringTable.LookupString624(), StringTable.LookupString625()), StringTable.LookupString23());
            }
        }

        private void StartPollTimer()
        {
            // GA ticks every 100 ms.
            this.GA.Interval = 100;
            this.GA.Start();
        }

        private void OnPollTimerTick(object ba, EventArgs bb)
        {
        }

        /// <summary>
        /// The desktop folder becomes the starting path of both path boxes and of OutputDirectory.
        /// </summary>
        private void InitDefaultPaths()
        {
            this.currentFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            this.fY.Text = this.currentFilePath;
            this.fileNameBox.Text = this.currentFilePath;
            this.OutputDirectory = this.currentFilePath;
        }


        /// <summary>
        /// Scales the form and all its controls by the screen scale percent, the same factor on
        /// both axes. At 150 percent the factor is 1.5 and an 800×600 form becomes 1200×900.
        /// </summary>
        public void ScaleToDpi()
        {
            int num = MainForm4.GetScalePercent();
            using (Graphics.FromHwnd(IntPtr.Zero))
            {
                float num3 = (float)num / 100f;
                float num4 = (float)num / 100f;
                int num5 = (int)((float)base.Size.Width * num3);
                int num6 = (int)((float)base.Size.Height * num4);
                this.ScaleControl(this, num5, num6, num3, num4);
            }
        }

        /// <summary>
        /// Walks the control tree depth-first, scaling position and size of each control with
        /// truncation; at 1.25 a Left of 15 becomes 18. Every level sets the form size to the same
        /// bb×bc. The font is scaled only while autoRefreshEnabled is false, and it is set true
        /// after the first control, so only the control passed first gets a new font; if the flag
        /// is already true no font changes.
        /// </summary>
        private void ScaleControl(Control ba, int bb, int bc, float bd, float be)
        {
            base.Size = new System.Drawing.Size(bb, bc);
            ba.Left = (int)((float)ba.Left * bd);
            ba.Top = (int)((float)ba.Top * be);
            ba.Width = (int)((float)ba.Width * bd);
            ba.Height = (int)((float)ba.Height * be);
            bool flag = !this.autoRefreshEnabled;
            if (flag)
            {
                ba.Font = new Font(ba.Font.FontFamily, ba.Font.Size * bd);
                this.autoRefreshEnabled = true;
            }
            foreach (Control control in ba.Controls)
            {
                this.ScaleControl(control, bb, bc, bd, be);
            }
        }

        /// <summary>
        /// Physical pixel width of the primary screen divided by WPF's device-independent width, as
        /// a truncated percent. 1920 pixels against 1536 units gives 125; with no scaling the
        /// result is 100.
        /// </summary>
        public static int GetScalePercent()
        {
            return (int)(100.0 * (double)Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth);
        }

        /// <summary>
        /// Maps 100, 125, 150 and 175 percent to 96, 120, 144 and 168 dpi, that is 96 × percent /
        /// 100; any other percent yields 0.
        /// </summary>
        private int PercentToDpi(int ba)
        {
            int num = 0;
            int num2 = ba;
            int num3 = num2;
            if (num3 != 100)
            {
                if (num3 != 125)
                {
                    if (num3 != 150)
                    {
                        if (num3 == 175)
                        {
                            num = 168;
                        }
                    }
                    else
                    {
                        num = 144;
                    }
                }
                else
                {
                    num = 120;
                }
            }
            else
            {
                num = 96;
            }
            return num;
        }

        public void SetMenuFont()
        {
            // The family name comes from LookupString21, at 10 points.
            this.fN.Font = new Font(StringTable.LookupString21(), 10f);
        }

        private void OnStartScanClick(object ba, EventArgs bb)
        {
            this.cE = true;
            this.StartScan();
        }


        /// <summary>
        /// Resets the scan flags and queues, then runs the scan only when at least one row is
        /// ticked; otherwise it shows caption34 and re-enables the controls. The sync thread starts
        /// before the controls are disabled and the background jobs start, and the waiting thread
        /// starts last. Both threads are foreground threads, so they keep the process alive until
        /// they end.
        /// </summary>
        public void StartScan()
        {
            this.isBusy = false;
            this.ClearQueues();
            this.hasPendingItem = true;
            bool flag = this.CountCheckedRows() > 0;
            if (flag)
            {
                Thread thread = new Thread(new ThreadStart(this.SyncSelectedRows));
                thread.Start();
                this.DisableControls();
                this.StartBackgroundJobs();
                Thread thread2 = new Thread(new ThreadStart(this.WaitForScanCompletion));
                thread2.Start();
            }
            else
            {
                this.ShowMessage(this.caption34, StringTable.LookupString23());
                this.EnableControls();
            }
        }


        /// <summary>
        /// Spins without sleeping and returns to the check only when the number of hosts equals
        /// CompletedCount. When lastError holds LookupString12 the results are posted to the UI
        /// thread; otherwise lastError is set back to LookupString12 so the next scan starts from
        /// that value.
        /// </summary>
        public void WaitForScanCompletion()
        {
            do
            {
            }
            while (this.hostList.Count<string>() != this.CompletedCount);
            bool flag = this.lastError == StringTable.LookupString12();
            if (flag)
            {
                // The grid and the record list are the UI thread's.
                this.InvokeOnUi(() =>
                {
                    // The steps run in order: the sheet name is logged, the status column filled,
                    // the records dialog shown modally (and any export it leads to finished), and
                    // only then the finish path logged.
                    this.AppendLog(this.DeviceSheetName);
                    this.FillStatusColumn();
                    this.ShowPendingRecords();
                    this.AppendLog(this.finishPath);
                });
            }
            else
            {
                this.lastError = StringTable.LookupString12();
            }
        }

        /// <summary>
        /// For each grid row, the filter is given the form and the row position, and fileQueue
        /// entries that pass its predicates set the row's status cell. With existing status text,
        /// the result is that text, LookupString95 and the third '$' field of the last matching
        /// entry; with no status, only that third field. A row with no matching entry gets the
        /// LookupString23 value, replacing any status it had, and an entry with fewer than three
        /// fields throws.
        /// </summary>
        private void FillStatusColumn()
        {
            MainForm4.PairContainsFilter filter = new MainForm4.PairContainsFilter();
            filter.Owner = this;
            string text = StringTable.LookupString23();
            for (filter.Position = 0; filter.Position < this.ResultsGrid.Rows.Count; filter.Position++)
            {
                object value = this.ResultsGrid.Rows[filter.Position].Cells[this.eighthColumnIndex].Value;
                if (value != null)
                {
                    foreach (string text2 in Enumerable.ToList<string>(Enumerable.Where<string>(this.fileQueue, new Func<string, bool>(filter.ContainsBothTokens))))
                    {
                        string[] array = text2.Split(new char[] { '$' });
                        text = value.ToString() + StringTable.LookupString95() + array[2];
                    }
                }
                else
                {
                    foreach (string text3 in Enumerable.ToList<string>(Enumerable.Where<string>(this.fileQueue, new Func<string, bool>(filter.ContainsBothParts))))
                    {
                        text = text3.Split(new char[] { '$' })[2];
                    }
                }
                this.ResultsGrid[this.eighthColumnIndex, filter.Position].Value = text;
                text = StringTable.LookupString23();
            }
        }

        /// <summary>
        /// Opens the records dialog only when there are pending records, keyed by DialogTarget. Its
        /// exit flag is passed with LookupString628, so from here an export always goes through
        /// ExportWorkbook.
        /// </summary>
        public void ShowPendingRecords()
        {
            bool flag = Enumerable.Count<string>(this.pendingRecords) > 0;
            if (flag)
            {
                this.useSingleSheetLayout = false;
                MainForm3 m = new MainForm3();
                m.SetCurrentKey(this.DialogTarget);
                m.SetRecords(this.pendingRecords);
                m.ShowDialog(this);
                this.HandleExportChoice(m.GetExitRequested(), StringTable.LookupString628());
            }
        }

        /// <summary>
        /// ba false does nothing, and a bb matching neither string does nothing. The export runs on
        /// an STA thread because the save dialog it opens needs a single-threaded apartment, and
        /// Join blocks the caller until the dialog closes and the file is written.
        /// </summary>
        public void HandleExportChoice(bool ba, string bb)
        {
            bool flag = ba;
            if (flag)
            {
                bool flag2 = bb == StringTable.LookupString628();
                if (flag2)
                {
                    this.useSingleSheetLayout = true;
                    Thread thread = new Thread(new ThreadStart(this.ExportWorkbook))
                    {
                        IsBackground = true
                    };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join();
                }
                else
                {
                    bool flag3 = bb == StringTable.LookupString629();
                    if (flag3)
                    {
                        // dialogPending switches FillGridSheet to the wider layout and is not
                        // cleared here.
                        this.dialogPending = true;
                        Thread thread2 = new Thread(new ThreadStart(this.ExportSingleSheet))
                        {
                            IsBackground = true
                        };
                        thread2.SetApartmentState(ApartmentState.STA);
                        thread2.Start();
                        thread2.Join();
                    }
                }
            }
        }

        /// <summary>
        /// Exports only after CompleteScan has set needsSync, otherwise shows PendingStatusText.
        /// The default name is LookupString630 followed by the local time in the LookupString627
        /// format. A chosen file whose extension is not LookupString632 is logged but nothing is
        /// written and no message is shown.
        /// </summary>
        private void ExportSingleSheet()
        {
            bool cx = this.needsSync;
            if (cx)
            {
                string gd = StringTable.LookupString630();
                DateTime now = DateTime.Now;
                now = now.ToLocalTime();
                string text = gd + now.ToString(StringTable.LookupString627());
                string text2 = StringTable.LookupString630();
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.Filter = StringTable.LookupString631();
                    saveFileDialog.FileName = text;
                    bool flag = saveFileDialog.ShowDialog() == DialogResult.OK;
                    if (flag)
                    {
                        this.WriteLog(text2, saveFileDialog.FileName, StringTable.LookupString23(), StringTable.LookupString23());
                        string text3 = saveFileDialog.FileName.ToString();
                        bool flag2 = Path.GetExtension(text3) == StringTable.LookupString632();
                        if (flag2)
                        {
                            // The directory part runs up to the last LookupString633; a path
                            // without it makes Substring throw.
                            string text4 = text3.Substring(0, text3.LastIndexOf(StringTable.LookupString633()));
                            bool flag3 = this.WriteGridWorkbook(text4, saveFileDialog.FileName, text3);
                            if (flag3)
                            {
                                this.ShowMessage(this.caption02, StringTable.LookupString23());
                            }
                            else
                            {
                                this.ShowMessage(this.caption03, StringTable.LookupString23());
                            }
                        }
                    }
                }
            }
            else
            {
                this.ShowMessage(this.PendingStatusText, StringTable.LookupString23());
            }
        }

        /// <summary>
        /// When the target exists, deletes any file in folder ba whose string form equals bb, then
        /// writes a new workbook: a header sheet from CreateHeaderSheet, filled by FillGridSheet,
        /// saved with FileMode.Create. The returned flag is true on every path that returns; a
        /// failure surfaces as an exception instead.
        /// </summary>
        private bool WriteGridWorkbook(string ba, string bb, string bc)
        {
            int num = 0;
            bool flag = true;
            bool flag2 = File.Exists(bc);
            if (flag2)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(ba);
                FileInfo[] files = directoryInfo.GetFiles();
                foreach (FileInfo fileInfo in files)
                {
                    string text = fileInfo.ToString();
                    bool flag3 = bb == text;
                    if (flag3)
                    {
                        files[num].Delete();
                    }
                    num++;
                }
            }
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = this.CreateHeaderSheet(workbook);
            sheet = this.FillGridSheet(sheet);
            using (FileStream fileStream = new FileStream(bc, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fileStream, false);
            }
            return flag;
        }

        /// <summary>
        /// Grid row i becomes sheet row i + 1, after the header row, and grid column j becomes
        /// sheet cell j - 1, skipping the checkbox column. Cells 1 and 3 of each row are read for
        /// every column, so a null in either throws. num is always 0, so the final write runs on
        /// every pass.
        /// </summary>
        private ISheet FillGridSheet(ISheet ba)
        {
            string text = StringTable.LookupString23();
            for (int i = 0; i < this.ResultsGrid.Rows.Count; i++)
            {
                IRow row = ba.CreateRow(i + 1);
                for (int j = 1; j < this.ResultsGrid.Columns.Count; j++)
                {
                    string psid = this.ResultsGrid.Rows[i].Cells[1].Value.ToString();
                    string ip = this.ResultsGrid.Rows[i].Cells[3].Value.ToString();
                    int num = 0;
                    bool flag = this.ResultsGrid.Rows[i].Cells[j].Value == null;
                    if (flag)
                    {
                        text = StringTable.LookupString23();
                    }
                    else
                    {
                        bool ff = this.dialogPending;
                        if (ff)
                        {
                            // With dialogPending and a value in grid column 6: that value goes to
                            // cell 5 and the five lookup values to cells 6 to 10 as j reaches 11.
                            // Then j becomes 12, the column-7 value is written to cell 12 and by
                            // the final write to cell 11, and the loop resumes at grid column 13.
                            // If column 6 is null this branch is skipped and no lookup values are
                            // written.
                            bool flag2 = j == 6;
                            if (flag2)
                            {
                                text = this.ResultsGrid.Rows[i].Cells[j].Value.ToString();
                                row.CreateCell(j - 1).SetCellValue(text);
                                ValueTuple<string, string, string, string, string> valueTuple = this.LookupExtraColumns(psid, ip, j);
                                string item = valueTuple.Item1;
                                string item2 = valueTuple.Item2;
                                string item3 = valueTuple.Item3;
                                string item4 = valueTuple.Item4;
                                string item5 = valueTuple.Item5;
                                j++;
                                row.CreateCell(j - 1).SetCellValue(item);
                                j++;
                                row.CreateCell(j - 1).SetCellValue(item2);
                                j++;
                                row.CreateCell(j - 1).SetCellValue(item3);
                                j++;
                                row.CreateCell(j - 1).SetCellValue(item4);
                                j++;
                                row.CreateCell(j - 1).SetCellValue(item5);
                                bool flag3 = this.ResultsGrid.Rows[i].Cells[7].Value != null;
                                if (flag3)
                                {
                                    text = this.ResultsGrid.Rows[i].Cells[7].Value.ToString();
                                    j++;
                                    row.CreateCell(j).SetCellValue(text);
                                }
                                else
                                {
                                    text = StringTable.LookupString23();
                                    j++;
                                    row.CreateCell(j).SetCellValue(text);
                                }
                            }
                            else
                            {
                                text = this.ResultsGrid.Rows[i].Cells[j].Value.ToString();
                            }
                        }
                        else
                        {
                            text = this.ResultsGrid.Rows[i].Cells[j].Value.ToString();
                        }
                    }
                    bool flag4 = num == 0;
                    if (flag4)
                    {
                        row.CreateCell(j - 1).SetCellValue(text);
                    }
                }
            }
            return ba;
        }

        /// <summary>
        /// Takes the last Notifications entry that contains both ba and the host taken from bb,
        /// splits it on '$' and each part on '#', and keeps the text after the first '#' for keys
        /// equal to LookupString72 to LookupString76, in that order of results. A part "k#v" whose
        /// k equals LookupString74 makes the third result "v". Unknown keys are ignored, a later
        /// part with the same key wins, a value containing '#' is cut there, and a matched key with
        /// no '#' throws. With no matching entry all five are the LookupString23 value.
        /// </summary>
        private ValueTuple<string, string, string, string, string> LookupExtraColumns(string ba, string bb, int bc)
        {
            string text = StringTable.LookupString23();
            string text2 = StringTable.LookupString23();
            string text3 = StringTable.LookupString23();
            string text4 = StringTable.LookupString23();
            string text5 = StringTable.LookupString23();
            string text6 = this.ExtractHost(bb);
            string[] array = new string[0];
            foreach (string text7 in this.Notifications)
            {
                bool flag = text7.IndexOf(ba) >= 0 && text7.IndexOf(text6) >= 0;
                if (flag)
                {
                    array = text7.Split(new char[] { '$' });
                }
            }
            bool flag2 = array.Length != 0;
            if (flag2)
            {
                foreach (string text8 in array)
                {
                    string[] array3 = text8.Split(new char[] { '#' });
                    string text9 = array3[0];
                    bool flag3 = text9 == StringTable.LookupString72();
                    if (flag3)
                    {
                        text = array3[1];
                    }
                    else
                    {
                        bool flag4 = text9 == StringTable.LookupString73();
                        if (flag4)
                        {
                            text2 = array3[1];
                        }
                        else
                        {
                            bool flag5 = text9 == StringTable.LookupString74();
                            if (flag5)
                            {
                                text3 = array3[1];
                            }
                            else
                            {
                                bool flag6 = text9 == StringTable.LookupString75();
                                if (flag6)
                                {
                                    text4 = array3[1];
                                }
                                else
                                {
                                    bool flag7 = text9 == StringTable.LookupString76();
                                    if (flag7)
                                    {
                                        text5 = array3[1];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return new ValueTuple<string, string, string, string, string>(text, text2, text3, text4, text5);
        }

        /// <summary>
        /// Works like ExportSingleSheet with its own name prefix and filter, but any extension
        /// other than LookupString632 goes to ExportCsv instead of being skipped. The boolean from
        /// ExportXlsx or ExportCsv chooses between caption02 and caption03.
        /// </summary>
        private void ExportWorkbook()
        {
            bool cx = this.needsSync;
            if (cx)
            {
                string gf = StringTable.LookupString634();
                DateTime now = DateTime.Now;
                now = now.ToLocalTime();
                string text = gf + now.ToString(StringTable.LookupString627());
                string text2 = StringTable.LookupString634();
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.Filter = StringTable.LookupString635();
                    saveFileDialog.FileName = text;
                    bool flag = saveFileDialog.ShowDialog() == DialogResult.OK;
                    if (flag)
                    {
                        this.WriteLog(text2, saveFileDialog.FileName, StringTable.LookupString23(), StringTable.LookupString23());
                        string text3 = saveFileDialog.FileName.ToString();
                        bool flag2 = Path.GetExtension(text3) == StringTable.LookupString632();
                        if (flag2)
                        {
                            string text4 = text3.Substring(0, text3.LastIndexOf(StringTable.LookupString633()));
                            bool flag3 = this.ExportXlsx(text4, saveFileDialog.FileName, text3);
                            if (flag3)
                            {
                                this.ShowMessage(this.caption02, StringTable.LookupString23());
                            }
                            else
                            {
                                this.ShowMessage(this.caption03, StringTable.LookupString23());
                            }
                        }
                        else
                        {
                            string text5 = text3.Substring(0, text3.LastIndexOf(StringTable.LookupString633()));
                            bool flag4 = this.ExportCsv(text5, saveFileDialog.FileName, text3);
                            if (flag4)
                            {
                                this.ShowMessage(this.caption02, StringTable.LookupString23());
                            }
                            else
                            {
                                this.ShowMessage(this.caption03, StringTable.LookupString23());
                            }
                        }
                    }
                }
            }
            else
            {
                this.ShowMessage(this.PendingStatusText, StringTable.LookupString23());
            }
        }
    }
}
