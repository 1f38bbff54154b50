/*
 * Presents read-only status for each ICM in a grid, with one column per ICM and one row per
 * sRowText label. Update with init true rebuilds the columns and row headers. Calls with init
 * false fill the cells from SettingTags, StateTags and the per-ICM arrays of the SystemInfo.
 * Clicking Exit only sets a flag, and the next Update call reports it by clearing the columns and
 * returning false. Log Selection sends the selected cells to the owner form as text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BRIVONOR.Smt.HSI;

namespace BRIVONOR.Smt.Client
{
    public class SystemInfoForm : Form
    {
        private IContainer components;
        private DataGridView mDataGridView;
        private Button mExitBtn;
        private Button mLogSelectionBtn;

        public SystemInfoForm()
        {
            InitializeComponent();
        }
        
        // return true if everything is fine, false if terminate
        public bool Update(SystemInfo info, bool init)
        {
            if (!mButtonDown)
            {
                // Avoid clicks on data grid view going to main form (where abort button is)
                mDataGridView.Focus();
            }

            if (init)
            {
                // Clearing the columns also removes the rows, so the Rows.Add below starts from an
                // empty grid.
                mDataGridView.Columns.Clear();

                for (int i = 0; i < info.IcmName.Length; i++)
                {
                    DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                    col.HeaderText = info.IcmName[i];
                    col.MinimumWidth = 60;
                    col.SortMode = DataGridViewColumnSortMode.NotSortable;
                    col.ReadOnly = true;
                    mDataGridView.Columns.Add(col);
                }
                
                // The last ICM column takes up the remaining width.
                mDataGridView.Columns[mDataGridView.ColumnCount - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                mDataGridView.Rows.Add(sRowText.GetLength(0));
                for (int i = 0; i < mDataGridView.RowCount; i++)
                {
                    // Row i gets label i, and the fill code below writes rows 0 to 13 by these
                    // positions.
                    mDataGridView.Rows[i].HeaderCell.Value = sRowText[i];
                }

            }
            else
            {
                // Column i is ICM i, and an init call must have built the grid before these cells
                // exist.
                TagStream settingTags = info.SettingTags;
                TagStream stateTags = info.StateTags;

                for (int i = 0; i < info.IcmName.Length; i++)
                {
                    // ExternalInputs bits used here: bit 16 clear means Master, bit 32 clear means
                    // the LED is enabled, and bit 2 clear means the frame counter reset is active.
                    mDataGridView[i, 0].Value = (stateTags[i, HsiTag.ExternalInputs] & 16) == 0 ? "Master" : "Slave";
                    mDataGridView[i, 1].Value = settingTags[i, HsiTag.SerialNumber1].ToString() + "-" + settingTags[i, HsiTag.SerialNumber2].ToString();
                    mDataGridView[i, 2].Value = settingTags.GetString(i, HsiTag.FirmwareVersion);
                    mDataGridView[i, 3].Value = settingTags.GetString(i, HsiTag.FpgaVersion);
                    // Any exception while reading the description makes the cell show Not
                    // supported.
                    try
                    {
                        mDataGridView[i, 4].Value = settingTags.GetString(i, HsiTag.LinearizationTableDescription);
                    }
                    catch
                    {
                        mDataGridView[i, 4].Value = "Not supported";
                    }
                    mDataGridView[i, 5].Value = info.GrabberSerialNumber[i];
                    mDataGridView[i, 6].Value = (stateTags[i, HsiTag.ExternalInputs] & 32) == 0 ? "OK" : "Disabled";
                    // A non-empty cell error text shows an error icon with this hint, and an empty
                    // string removes it.
                    mDataGridView[i, 6].ErrorText = (stateTags[i, HsiTag.ExternalInputs] & 32) == 0 ? "" : "Check ICM wiring";
                    mDataGridView[i, 7].Value = (stateTags[i, HsiTag.ExternalInputs] & 2) == 0 ? "Active" : "Inactive";
                    mDataGridView[i, 8].Value = stateTags[i, HsiTag.FrameCounter];

                    // Nanoseconds become microseconds with three decimals, so 50000 shows as
                    // 50.000.
                    mDataGridView[i, 9].Value = string.Format("{0:f3}", stateTags[i, HsiTag.ActualIntegrationTimeNanosec] / 1000f);
                    int speedMode = stateTags[i, HsiTag.CurrentSpeedMode];
                    // Mode n shows as the fraction 1/2^n, so 3 gives 1/8; values above 14 show
                    // Invalid.
                    if (speedMode <= 14)
                    {
                        mDataGridView[i, 10].Value = string.Format("1/{0}", 1 << speedMode);
                    }
                    else
                    {
                        mDataGridView[i, 10].Value = mDataGridView[i, 11].Value = "Invalid";
                    }
                    // The result is rounded to a whole number, and a negative result shows
                    // Invalid.
                    double velocity = Math.Round(1524d / (settingTags[i, HsiTag.PhysResolutionVertical] * Hsi.GetActualIntegrationTime(stateTags, i)));
                    mDataGridView[i, 11].Value = (velocity < 0) ? "Invalid" : velocity.ToString();

                    // PixelClockPresent and LineValidPresent are indexed by ICM, like the columns.
                    mDataGridView[i, 12].Value = info.PixelClockPresent[i] ? "OK" : "Missing";
                    mDataGridView[i, 12].ErrorText = info.PixelClockPresent[i] ? "" : "Check camera link connection";
                    mDataGridView[i, 13].Value = info.LineValidPresent[i] ? "OK" : "Missing";
                    mDataGridView[i, 13].ErrorText = info.LineValidPresent[i] ? "" : "Check encoder signal";
                }
            }

            // The flag is reset and the columns cleared, so the form is only used again after a
            // new call with init true.
            if (mTerminate)
            {
                mTerminate = false;
                mDataGridView.Columns.Clear();
                return false;
            }

            return true;
        }

        /// <summary>
        /// MouseDown and MouseUp on both buttons bracket a click, so Update does not move focus to
        /// the grid in the middle of it.
        /// </summary>
        private void Button_MouseDown(object sender, MouseEventArgs e)
        {
            mButtonDown = true;
        }

        private void Button_MouseUp(object sender, MouseEventArgs e)
        {
            mButtonDown = false;
        }

        /// <summary>
        /// Only records the request; Update acts on it at its next call.
        /// </summary>
        private void ExitBtn_Click(object sender, EventArgs e)
        {
            mTerminate = true;
        }

        private void LogSelectionBtn_Click(object sender, EventArgs e)
        {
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SystemInfoForm));
            this.mDataGridView = new DataGridView();
            this.mExitBtn = new Button();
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
            this.mDataGridView.ReadOnly = true;
            rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = Color.FromArgb(224, 224, 224);
            rowHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            rowHeaderStyle.ForeColor = Color.Navy;
            rowHeaderStyle.SelectionBackColor = SystemColors.Highlight;
            rowHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
            rowHeaderStyle.WrapMode = DataGridViewTriState.True;
            this.mDataGridView.RowHeadersDefaultCellStyle = rowHeaderStyle;
            this.mDataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.mDataGridView.ShowEditingIcon = false;
            this.mDataGridView.ShowRowErrors = false;
            this.mDataGridView.Size = new Size(864, 340);
            this.mDataGridView.TabIndex = 0;
            // 
            // mExitBtn
            // 
            this.mExitBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mExitBtn.BackColor = Color.FromArgb(192, 192, 200);
            this.mExitBtn.DialogResult = DialogResult.Cancel;
            this.mExitBtn.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            this.mExitBtn.FlatStyle = FlatStyle.Flat;
            this.mExitBtn.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mExitBtn.ForeColor = Color.Navy;
            this.mExitBtn.Location = new Point(739, 382);
            this.mExitBtn.Name = "mExitBtn";
            this.mExitBtn.Size = new Size(137, 23);
            this.mExitBtn.TabIndex = 4;
            this.mExitBtn.Text = "Exit";
            this.mExitBtn.UseVisualStyleBackColor = false;
            this.mExitBtn.Click += new EventHandler(this.ExitBtn_Click);
            this.mExitBtn.MouseDown += new MouseEventHandler(this.Button_MouseDown);
            this.mExitBtn.MouseUp += new MouseEventHandler(this.Button_MouseUp);
            // 
            // mLogSelectionBtn
            // 
            this.mLogSelectionBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.mLogSelectionBtn.BackColor = Color.FromArgb(192, 192, 200);
            this.mLogSelectionBtn.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            this.mLogSelectionBtn.FlatStyle = FlatStyle.Flat;
            this.mLogSelectionBtn.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLogSelectionBtn.ForeColor = Color.Navy;
            this.mLogSelectionBtn.Location = new Point(580, 382);
            this.mLogSelectionBtn.Name = "mLogSelectionBtn";
            this.mLogSelectionBtn.Size = new Size(137, 23);
            this.mLogSelectionBtn.TabIndex = 5;
            this.mLogSelectionBtn.Text = "Log Selection";
            this.mLogSelectionBtn.UseVisualStyleBackColor = false;
            this.mLogSelectionBtn.Click += new EventHandler(this.LogSelectionBtn_Click);
            this.mLogSelectionBtn.MouseDown += new MouseEventHandler(this.Button_MouseDown);
            this.mLogSelectionBtn.MouseUp += new MouseEventHandler(this.Button_MouseUp);
            // 
            // SystemInfoForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(224, 224, 224);
            this.CancelButton = this.mExitBtn;
            this.ClientSize = new Size(889, 433);
            this.ControlBox = false;
            this.Controls.Add(this.mLogSelectionBtn);
            this.Controls.Add(this.mExitBtn);
            this.Controls.Add(this.mDataGridView);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SystemInfoForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "SMT - System Information";
            ((ISupportInitialize)(this.mDataGridView)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Set by Exit, then read and reset by Update.
        /// </summary>
        private bool mTerminate;
        /// <summary>
        /// True between MouseDown and MouseUp on either button.
        /// </summary>
        private bool mButtonDown;


        /// <summary>
        /// Row labels, in the row order that Update fills.
        /// </summary>
        private static string[] sRowText = { 
                    "Sync configuration",
                    "ICM serial number",
                    "Firmware version",
                    "FPGA version", 
                    "Linearization table",
                    "Grabber serial number",
                    "LED enable",
                    "Frame counter reset",
                    "Frame counter",
                    "Integration time [µs]",
                    "Speed mode",
                    "Web speed [m/min]",
                    "Pixel clock",
                    "Line valid"
                };
    }
}
