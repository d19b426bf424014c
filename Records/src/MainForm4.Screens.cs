using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Strings;

namespace Records
{
    // The screens and exports that the main window opens from its otherwise unused buttons (see
    // the README): the certificate status (MainForm, ResultForm before J16), the device list
    // comparison, the certificate restore, the access address, the PDF report and the
    // configuration workbooks.
    public partial class MainForm4
    {
        /// <summary>
        /// The devices' answers to the status query, "key$host$JSON", as MainForm reads them.
        /// </summary>
        private List<string> certificateStatus = new List<string>();

        /// <summary>
        /// Asks each ticked device for its certificate status (job LS901); ReplyToClient keeps the
        /// answers. Like the scheduled report, it runs on the calling thread. Returns the number of
        /// ticked devices.
        /// </summary>
        private int QueryCertificateStatus()
        {
            string code = StringTable.LookupString901();
            ClearQueues();
            Notifications.Clear();
            certificateStatus.Clear();
            int count = CollectCheckedRows();
            if (count == 0)
            {
                ShowMessage(ReadFailedMessage, StringTable.LookupString23());
                return 0;
            }
            ApplyProfileByCode(code);
            CurrentSessionId = GetDeviceType(code);
            for (int i = 0; i < hostList.Count; i++)
            {
                CurrentItemName = hostList[i];
                WriteLog(CurrentSessionId, PendingItemKeys[i], hostList[i], StringTable.LookupString356());
                ConnectToServer(code);
            }
            CompletedCount = 0;
            return count;
        }

        /// <summary>
        /// valueBox23: the certificate status of the ticked devices in MainForm's grid.
        /// </summary>
        private void OnStatusGridClick(object sender, EventArgs e)
        {
            if (QueryCertificateStatus() > 0)
            {
                using (MainForm form = new MainForm { SourcePath = DialogTarget, Entries = new List<string>(certificateStatus) })
                {
                    form.ShowDialog(this);
                }
            }
        }

        /// <summary>
        /// valueBox22: the ticked devices' certificates are reviewed in ResultForm; on confirm only
        /// the devices it flags stay ticked, and J16 distributes to them.
        /// </summary>
        private void OnReviewCertificatesClick(object sender, EventArgs e)
        {
            if (QueryCertificateStatus() == 0)
            {
                return;
            }
            List<string> flagged;
            using (ResultForm review = new ResultForm())
            {
                review.SetPageKey(DialogTarget);
                review.SetRows(new List<string>(Notifications));
                review.ShowDialog(this);
                if (!review.GetIsSubmitted())
                {
                    return;
                }
                flagged = review.GetExtraRows();
            }
            // A flagged row is "key$host$kind$...".
            List<string> hosts = flagged.Select(row => row.Split('$')[1]).ToList();
            foreach (DataGridViewRow row in ResultsGrid.Rows)
            {
                if (!row.IsNewRow)
                {
                    row.Cells[0].Value = hosts.Contains(ExtractHost(row.Cells[3].Value.ToString()));
                }
            }
            OnVerifyClick(sender, e);
        }

        /// <summary>
        /// ClientLabel: a device list saved earlier (CSV, or a workbook of the export) compared
        /// with the devices in the grid.
        /// </summary>
        private void OnCompareListClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "*.csv;*.xlsx|*.csv;*.xlsx" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // The reference has the file's layout: the row number, then the grid's columns
                // without the tick box.
                DataTable devices = new DataTable();
                devices.Columns.Add(StringTable.hu(), typeof(int));
                for (int column = 1; column < ResultsGrid.Columns.Count; column++)
                {
                    devices.Columns.Add(ResultsGrid.Columns[column].Name, typeof(string));
                }
                foreach (DataGridViewRow row in ResultsGrid.Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow))
                {
                    DataRow item = devices.NewRow();
                    item[0] = row.Index + 1;
                    for (int column = 1; column < ResultsGrid.Columns.Count; column++)
                    {
                        item[column] = (object)row.Cells[column].Value?.ToString() ?? DBNull.Value;
                    }
                    devices.Rows.Add(item);
                }
                using (DataCompareForm compare = new DataCompareForm())
                {
                    compare.SetFilePath(dialog.FileName);
                    compare.LoadFile(dialog.FileName);
                    compare.BindReferenceGrid(devices);
                    compare.ShowDialog(this);
                }
            }
        }

        /// <summary>
        /// valueBox24: restores the issuing certificate's folders from a backup.
        /// </summary>
        private void OnRestoreCertificateClick(object sender, EventArgs e)
        {
            using (InstallerForm restore = new InstallerForm())
            {
                restore.SetProfile(DialogTarget);
                restore.ShowDialog(this);
            }
        }

        /// <summary>
        /// valueBox04: the access address (range and connection count) in its JSON file.
        /// </summary>
        private void OnAccessAddressClick(object sender, EventArgs e)
        {
            using (Shell.IpAddressDialog dialog = new Shell.IpAddressDialog { ProfileName = DialogTarget })
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// valueBox10: a measurement report (PDF) to its result JSON, written beside the PDF.
        /// </summary>
        private void OnPdfReportClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "*.pdf|*.pdf" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                string json = Path.ChangeExtension(dialog.FileName, ".json");
                new Shell.PdfMeasurementExporter().ExportReport(dialog.FileName, json);
                ShowMessage(File.Exists(json) ? caption02 : caption03, json);
            }
        }

        /// <summary>
        /// valueBox01 and valueBox02: device description files (text or JSON, several at once) to
        /// the configuration workbooks, for the model of the first ticked device.
        /// </summary>
        private void OnImportTextClick(object sender, EventArgs e)
        {
            ExportConfiguration(false);
        }

        private void OnImportJsonClick(object sender, EventArgs e)
        {
            ExportConfiguration(true);
        }

        private void ExportConfiguration(bool json)
        {
            string model = FirstCheckedModel();
            if (model == null)
            {
                return;
            }
            BrowseFiles(json ? "*.json|*.json" : "*.txt|*.txt");
            if (!IsActive)
            {
                return;
            }
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.oe(), StringTable.Pl());
            RetryUntilSuccess(folder);
            bool written = json ? reportBuilder.ImportJsonAndExport(OutputDirectory, folder, model) : reportBuilder.ImportTextAndExport(OutputDirectory, folder, model);
            ShowMessage(written ? caption02 : caption03, folder);
        }

        /// <summary>
        /// valueBox03: a source workbook to the gateway's import workbooks and its device, binding
        /// and topic JSON, for the model of the first ticked device.
        /// </summary>
        private void OnExportWorkbookClick(object sender, EventArgs e)
        {
            string model = FirstCheckedModel();
            if (model == null)
            {
                return;
            }
            SelectFile(StringTable.LookupString1411());
            if (!IsActive)
            {
                return;
            }
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString1517(), StringTable.LookupString1583());
            RetryUntilSuccess(folder);
            RetryUntilSuccess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString3004(), StringTable.LookupString1208()));
            RetryUntilSuccess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString3004(), StringTable.LookupString3005()));
            try
            {
                progressBar.ExportAll(OutputDirectory, model);
                ShowMessage(caption02, folder);
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                ShowMessage(caption03, ex.Message);
            }
        }

        /// <summary>
        /// The model (column 1) of the first ticked device, or null after the notice that none is
        /// ticked.
        /// </summary>
        private string FirstCheckedModel()
        {
            ClearQueues();
            if (CollectCheckedRows() == 0)
            {
                ShowMessage(ReadFailedMessage, StringTable.LookupString23());
                return null;
            }
            return PendingItemKeys[0];
        }
    }
}
