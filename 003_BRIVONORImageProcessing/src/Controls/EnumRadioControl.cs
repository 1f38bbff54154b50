/*
 * Shows one radio button per member of an enum type in a group box that fills the control, and
 * tracks the selected member. Setting EnumType, directly or through EnumName, rebuilds the
 * buttons. Value pushes a selection into them, and RadioButton_CheckedChanged copies a user's
 * choice into mValue and raises ValueChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;

namespace BRIVONOR.ImageProcessing.Controls
{
    public class EnumRadioControl : UserControl
    {
        // Members
        private Type mEnumType;
        private GroupBox mGroupBox;
        private string mEnumName = "";
        /// <summary>
        /// Starts as a boxed int 0, which never equals an enum member held in a button Tag.
        /// </summary>
        private object mValue = 0;

        // Constructors
        public EnumRadioControl()
        {
            this.mGroupBox = new GroupBox();
            this.mGroupBox.Dock = DockStyle.Fill;
            this.mGroupBox.Parent = this;
        }

        // Properties
        public Type EnumType
        {
            get
            {
                return this.mEnumType;
            }
            set
            {
                // Detach the handlers first so the discarded buttons stop calling back into this
                // control.
                foreach (Control c in this.mGroupBox.Controls)
                {
                    RadioButton rb = c as RadioButton;
                    if (rb != null) rb.CheckedChanged -= new EventHandler(this.RadioButton_CheckedChanged);
                }
                this.mGroupBox.Controls.Clear();
                this.mEnumType = value;
                if (this.mEnumType == null) return;

                string[] names = Enum.GetNames(this.mEnumType);
                int[] values = (int[])Enum.GetValues(this.mEnumType);

                for (int i = 0; i < names.Length; i++)
                {
                    RadioButton rb = new RadioButton();
                    // Inserts a space between a lowercase letter and the uppercase letter after
                    // it, e.g. ZoomFit becomes Zoom Fit; a run of capitals such as RGB stays
                    // joined.
                    rb.Text = Regex.Replace(names[i], "(?<lower>[a-z])(?<upper>[A-Z])", "${lower} ${upper}");
                    rb.Tag = Enum.ToObject(this.mEnumType, values[i]);
                    rb.AutoSize = true;
                    // Buttons are stacked 18 pixels apart starting at y = 18, e.g. the third is at
                    // y = 54.
                    rb.Location = new Point(6, 18*(i+1));
                    rb.TabIndex = i;
                    rb.TabStop = true;
                    rb.UseVisualStyleBackColor = true;
                    rb.CheckedChanged += new EventHandler(this.RadioButton_CheckedChanged);
                    rb.Parent = this.mGroupBox;
                }
            }
        }

        public string EnumName
        {
            get
            {
                if (this.mEnumType == null) return this.mEnumName;
                else return this.mEnumType.ToString();
            }
            set
            {
                this.mEnumName = value;
                // With throwOnError false, an unknown name yields null instead of an exception,
                // and the null type clears the buttons.
                this.EnumType = Type.GetType(value, false);
            }
        }

        public string Title
        {
            get
            {
                return this.mGroupBox.Text;
            }
            set
            {
                this.mGroupBox.Text = value;
            }
        }

        public object Value
        {
            get
            {
                return this.mValue;
            }
            set
            {
                foreach (Control c in this.mGroupBox.Controls)
                {
                    RadioButton rb = c as RadioButton;
                    // value must be non-null. Checking a button fires RadioButton_CheckedChanged,
                    // so setting Value can also raise ValueChanged.
                    if (rb != null) rb.Checked = value.Equals(rb.Tag);
                }
                this.mValue = value;
            }
        }

        // Events
        public event EventHandler<EventArgs> ValueChanged;

        // Event Triggering Methods
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // Siblings being unchecked fire this handler too; only the newly checked button
            // updates the value and raises the event.
            if (rb.Checked)
            {
                this.mValue = rb.Tag;

                EventHandler<EventArgs> eh = this.ValueChanged;
                if (eh != null) eh(this, EventArgs.Empty);
            }
        }
    }
}
