/*
 * Shows one editable grid column per ICM name in a SystemInfo, plus a read-only column of
 * reference values, and one row per entry in sRowText. FillCells converts the shared SettingTags
 * into display units, and ReadCells converts edited cells back into the same TagStream. The two
 * methods must therefore keep mirror-image conversions and the same row order. Each finished cell
 * edit runs ReadCells and then FillCells, so the grid shows values as they were stored after
 * rounding. Download runs ReadCells once more before its OK result closes the dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BRIVONOR.Smt.HSI;

namespace BRIVONOR.Smt.Client
{
    public class DownloadSettingsForm : Form
    {
        /// <summary>
        /// ReadCells writes edits through this object's SettingTags property.
        /// </summary>
        private SystemInfo mInfo;

        private IContainer components;
        private DataGridView mDataGridView;
        private Button mCancelBtn;
        private Button mDownloadBtn;
        private Button mLogSelectionBtn;

        public DownloadSettingsForm(SystemInfo info)
        {
            mInfo = info;

            InitializeComponent();

            // The ICM columns come first, so grid column i is ICM i in FillCells and ReadCells.
            // The uint value type makes the grid reject non-numeric or negative input through
            // DataError.
            for (int i = 0; i < info.IcmName.Length; i++)
            {
                DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                col.HeaderText = info.IcmName[i];
                col.MinimumWidth = 60;
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
                col.ValueType = typeof(uint);
                mDataGridView.Columns.Add(col);
            }

            DataGridViewTextBoxColumn col2 = new DataGridViewTextBoxColumn();
            col2.HeaderText = "Standard value";
            col2.DefaultCellStyle.Font = new Font(mDataGridView.DefaultCellStyle.Font, FontStyle.Italic);
            col2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            col2.SortMode = DataGridViewColumnSortMode.NotSortable;
            col2.ReadOnly = true;
            mDataGridView.Columns.Add(col2);
            // Index of the reference column, which follows the ICM columns; for example it is 3
            // when there are three ICMs.
            int colNr = col2.DisplayIndex;

            // One row per sRowText entry: its first field becomes the row header and its second
            // fills the reference column.
            mDataGridView.Rows.Add(sRowText.GetLength(0));
            for (int i = 0; i < mDataGridView.RowCount; i++)
            {
                mDataGridView.Rows[i].HeaderCell.Value = sRowText[i, 0];
                mDataGridView[colNr, i].Value = sRowText[i, 1];
            }

            FillCells();
        }

        private void FillCells()
        {
            TagStream tags = mInfo.SettingTags;

            for (int i = 0; i < mInfo.IcmName.Length; i++)
            {
                mDataGridView[i, 0].Value = tags[i, HsiTag.FirstValidPixel];
                mDataGridView[i, 1].Value = tags[i, HsiTag.LineLength];

                // first white ref pixel must be a multiple of 8
                int pixelDivider = tags.Exists(i, HsiTag.HorizontalWrefStart) ? 1 : 8;
                // Without a HorizontalWrefStart tag, the stored value counts groups of 8 pixels,
                // so a stored 192 shows as 1536.
                mDataGridView[i, 2].Value = (pixelDivider * tags[i, HsiTag.FirstWhiteRefPixel]);

                // RGB line distance should be rounded to 3 decimal digits
                mDataGridView[i, 3].Value = ((1000 * tags.GetRgbLineDistance(i)) + 512) / 1024;
                // Stored and displayed values are related by 25400000 / x in both directions: 300
                // µm is stored as 84666, which shows as 300 again.
                mDataGridView[i, 4].Value = (25400000 / tags[i, HsiTag.PhysResolutionVertical]);
                mDataGridView[i, 5].Value = tags[i, HsiTag.IntegrationTimeNanosec];
                // Only element 4 is shown; ReadCells derives element 3 from it.
                mDataGridView[i, 6].Value = tags[i, HsiTag.SyncModeSpeedRange, 4];

                // The value is split across two 16-bit elements, low half first.
                int resolution = (tags[i, HsiTag.ExtendedSyncMode, 0] + (tags[i, HsiTag.ExtendedSyncMode, 1] << 16));
                mDataGridView[i, 7].Value = resolution;
                mDataGridView[i, 8].Value = tags[i, HsiTag.ScanDirection];
            }
        }

        private void ReadCells()
        {
            TagStream tags = mInfo.SettingTags;

            for (int i = 0; i < mInfo.IcmName.Length; i++)
            {
                tags[i, HsiTag.FirstValidPixel] = Convert.ToInt32(mDataGridView[i, 0].Value);
                // Clearing the two low bits rounds down to a multiple of 4, so 2306 becomes 2304.
                tags[i, HsiTag.LineLength] = Convert.ToInt32(mDataGridView[i, 1].Value) & ~3;
                int pixelDivider = tags.Exists(i, HsiTag.HorizontalWrefStart) ? 1 : 8;
                // Integer division drops the remainder, so 1540 is stored as 192 and redisplayed
                // as 1536.
                tags[i, HsiTag.FirstWhiteRefPixel] = Convert.ToInt32(mDataGridView[i, 2].Value) / pixelDivider;

                // RGB line distance should be rounded to 3 decimal digits
                tags.SetRgbLineDistance(i, ((Convert.ToInt32(mDataGridView[i, 3].Value) << 10) + 500) / 1000);
                // An entry of 0 throws DivideByZeroException here, and CellEndEdit shows it on the
                // row.
                tags[i, HsiTag.PhysResolutionVertical] = 25400000 / Convert.ToInt32(mDataGridView[i, 4].Value);
                tags[i, HsiTag.IntegrationTimeNanosec] = Convert.ToInt32(mDataGridView[i, 5].Value);
                int ledLevel = Convert.ToInt32(mDataGridView[i, 6].Value);
                // Element 3 is one more than the number of whole 256 steps: 600 gives 3 and 255
                // gives 1.
                tags[i, HsiTag.SyncModeSpeedRange, 3] = ledLevel / 256 + 1;
                tags[i, HsiTag.SyncModeSpeedRange, 4] = ledLevel;

                int resolution = Convert.ToInt32(mDataGridView[i, 7].Value);
                // For example, 70000 splits into a low half of 4464 and a high half of 1, which
                // FillCells recombines as 4464 + (1 << 16).
                tags[i, HsiTag.ExtendedSyncMode, 0] = resolution & 0xFFFF;
                tags[i, HsiTag.ExtendedSyncMode, 1] = resolution >> 16;
                tags[i, HsiTag.ScanDirection] = Convert.ToInt32(mDataGridView[i, 8].Value);
            }
        }

        /// <summary>
        /// The uint columns raise DataError on text that does not parse. When the user leaves the
        /// grid, the message shows on the row and focus is allowed to leave.
        /// </summary>
        private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e) 
        {
            if ((e.Context & DataGridViewDataErrorContexts.LeaveControl) != 0)
            {
                e.Cancel = false;
                mDataGridView.Rows[e.RowIndex].ErrorText = e.Exception.Message;
            }
        }

        /// <summary>
        /// While a cell is being edited, Download cannot close the dialog, and the form has no
        /// CancelButton for Escape to trigger.
        /// </summary>
        private void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            mDownloadBtn.Enabled = false;
            this.CancelButton = null;
        }

        /// <summary>
        /// Restores both, writes every cell to the tags and reloads them, so an entry reappears as
        /// stored; for example, a line length of 2306 reappears as 2304.
        /// </summary>
        private void DataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            mDataGridView.Rows[e.RowIndex].ErrorText = "";
            mDownloadBtn.Enabled = true;
            this.CancelButton = mCancelBtn;
            // A cleared cell or a vertical resolution of 0 cannot be read; the row shows why, and
            // FillCells puts the setting's value back.
            try
            {
                ReadCells();
            }
            catch (Exception ex)
            {
                mDataGridView.Rows[e.RowIndex].ErrorText = ex.Message;
            }
            FillCells();
        }

        /// <summary>
        /// The button's DialogResult is OK, so the form closes after this final ReadCells.
        /// </summary>
        private void DownloadBtn_Click(object sender, EventArgs e)
        {
            ReadCells();
        }

        private void LogSelectionBtn_Click(object sender, EventArgs e)
        {
            // GetClipboardContent gives null when no cells are selected, and then nothing is
            // logged.
            DataObject dataObj = mDataGridView.GetClipboardContent();
            if (dataObj == null)
            {
                return;
            }
            // The selected cells go to the owning form's ISmtFeedback Report as an info message.
            ISmtFeedback remote = Owner as ISmtFeedback;
            remote.Report("\n" + dataObj.GetText() + "\n", MessageType.Info);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DataGridViewCellStyle columnHeaderStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeaderStyle = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DownloadSettingsForm));
            this.mDataGridView = new DataGridView();
            this.mCancelBtn = new Button();
            this.mDownloadBtn = new Button();
            this.mLogSelectionBtn = new Button();
            ((ISupportInitialize)(this.mDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // mDataGridView
            // 
            this.mDataGridView.AllowUserToAddRows = false;
            this.mDataGridView.AllowUserToDeleteRows = false;
            this.mDataGridView.AllowUserToResizeRows = false;
            this.mDataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.mDataGridView.BackgroundColor = Color.FromArgb(224, 224, 224);
            this.mDataGridView.BorderStyle = BorderStyle.None;
            columnHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            columnHeaderStyle.BackColor = Color.FromArgb(224, 224, 224);
            columnHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            columnHeaderStyle.ForeColor = Color.Navy;
            columnHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            columnHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
            columnHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.mDataGridView.ColumnHeadersDefaultCellStyle = columnHeaderStyle;
            this.mDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = SystemColors.Window;
            cellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            cellStyle.ForeColor = Color.FromArgb(64, 64, 64);
            cellStyle.SelectionBackColor = SystemColors.Highlight;
            cellStyle.SelectionForeColor = SystemColors.HighlightText;
            cellStyle.WrapMode = DataGridViewTriState.False;
            this.mDataGridView.DefaultCellStyle = cellStyle;
            this.mDataGridView.Location = new Point(12, 12);
            this.mDataGridView.Name = "mDataGridView";
            rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = Color.FromArgb(224, 224, 224);
            rowHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            rowHeaderStyle.ForeColor = Color.Navy;
            rowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            rowHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
            rowHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.mDataGridView.RowHeadersDefaultCellStyle = rowHeaderStyle;
            this.mDataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.mDataGridView.Size = new Size(651, 236);
            this.mDataGridView.TabIndex = 0;
            this.mDataGridView.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.DataGridView_CellBeginEdit);
            this.mDataGridView.CellEndEdit += new DataGridViewCellEventHandler(this.DataGridView_CellEndEdit);
            this.mDataGridView.DataError += new DataGridViewDataErrorEventHandler(this.DataGridView_DataError);
            // 
            // mCancelBtn
            // 
            this.mCancelBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mCancelBtn.BackColor = Color.FromArgb(192, 192, 200);
            this.mCancelBtn.DialogResult = DialogResult.Cancel;
            this.mCancelBtn.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            this.mCancelBtn.FlatStyle = FlatStyle.Flat;
            this.mCancelBtn.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mCancelBtn.ForeColor = Color.Navy;
            this.mCancelBtn.Location = new Point(526, 276);
            this.mCancelBtn.Name = "mCancelBtn";
            this.mCancelBtn.Size = new Size(137, 23);
            this.mCancelBtn.TabIndex = 4;
            this.mCancelBtn.Text = "Cancel";
            this.mCancelBtn.UseVisualStyleBackColor = false;
            // 
            // mDownloadBtn
            // 
            this.mDownloadBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mDownloadBtn.BackColor = Color.FromArgb(192, 192, 200);
            this.mDownloadBtn.DialogResult = DialogResult.OK;
            this.mDownloadBtn.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            this.mDownloadBtn.FlatStyle = FlatStyle.Flat;
            this.mDownloadBtn.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mDownloadBtn.ForeColor = Color.Navy;
            this.mDownloadBtn.Location = new Point(366, 276);
            this.mDownloadBtn.Name = "mDownloadBtn";
            this.mDownloadBtn.Size = new Size(137, 23);
            this.mDownloadBtn.TabIndex = 5;
            this.mDownloadBtn.Text = "Download";
            this.mDownloadBtn.UseVisualStyleBackColor = false;
            this.mDownloadBtn.Click += new EventHandler(this.DownloadBtn_Click);
            // 
            // mLogSelectionBtn
            // 
            this.mLogSelectionBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mLogSelectionBtn.BackColor = Color.FromArgb(192, 192, 200);
            this.mLogSelectionBtn.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            this.mLogSelectionBtn.FlatStyle = FlatStyle.Flat;
            this.mLogSelectionBtn.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLogSelectionBtn.ForeColor = Color.Navy;
            this.mLogSelectionBtn.Location = new Point(208, 276);
            this.mLogSelectionBtn.Name = "mLogSelectionBtn";
            this.mLogSelectionBtn.Size = new Size(137, 23);
            this.mLogSelectionBtn.TabIndex = 6;
            this.mLogSelectionBtn.Text = "Log Selection";
            this.mLogSelectionBtn.UseVisualStyleBackColor = false;
            this.mLogSelectionBtn.Click += new EventHandler(this.LogSelectionBtn_Click);
            // 
            // DownloadSettingsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(224, 224, 224);
            this.CancelButton = this.mCancelBtn;
            this.ClientSize = new Size(676, 327);
            this.ControlBox = false;
            this.Controls.Add(this.mLogSelectionBtn);
            this.Controls.Add(this.mDownloadBtn);
            this.Controls.Add(this.mCancelBtn);
            this.Controls.Add(this.mDataGridView);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadSettingsForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "SMT - Download Settings";
            ((ISupportInitialize)(this.mDataGridView)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each row pairs a label with a reference value, and its position is the row index that
        /// FillCells and ReadCells use.
        /// </summary>
        private static string[,] sRowText = {
                    { "First valid pixel", "416 ± 40" },
                    { "Line length [pixel]", "2304 (multiple of 4)" },
                    { "First white reference pixel", "1536 = 416 + 2304/2 - 32 (multiple of 8)" },
                    { "RGB delay [1/1000 lines]", "4000" },
                    { "Vertical resolution [µm]", "300" },
                    { "Integration time [ns]", "50000" },
                    { "Nominal speed [mm/s]", "6000 = 1e6 * 300 / 50000" },
                    { "Encoder resolution [nm]", "nanometer per edge" },
                    { "Scan direction", "0 or 1" }
                };
    }
}
