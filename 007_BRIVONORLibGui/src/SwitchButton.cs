/*
 * Makes a button behave as a toggle. Each click flips Checked while AutoCheck is on, and the
 * Pressed state reported to the base button follows Checked. Setting Checked raises CheckedChanged
 * and repaints only when the value really changes.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using BRIVONOR.Lib.Gui.Drawing;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui
{
    public class SwitchButton : Button
    {
        bool mChecked;
        bool mAutoCheck;

        //
        // Constructors
        //
        public SwitchButton(ButtonPainter painter) : base(painter)
        {
            mChecked = false;
            mAutoCheck = true;
            // The click handler toggles through the Checked property, so the change event and the
            // repaint both happen.
            Click += EH_Click;
        }

        //
        // Events
        //
        public event EventHandler CheckedChanged;
        public event EventHandler AutoCheckChanged;

        //
        // Properties
        //
        public bool Checked
        {
            get
            {
                return mChecked;
            }
            set
            {
                if (mChecked != value)
                {
                    mChecked = value;
                    // The event is raised before Invalidate, so handlers already see the new
                    // value.
                    OnCheckedChanged(EventArgs.Empty);
                    this.Invalidate();
                }
            }
        }

        public bool AutoCheck
        {
            get
            {
                return mAutoCheck;
            }
            set
            {
                mAutoCheck = value;
            }
        }

        //
        // Event handlers
        //
        void EH_Click(object sender, EventArgs e)
        {
            if (mAutoCheck)
                this.Checked = !this.Checked;
        }

        /// <summary>
        /// Reports the checked flag in place of the base button's own pressed state.
        /// </summary>
        protected override bool Pressed
        {
            get
            {
                return mChecked;
            }
        }

        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (CheckedChanged != null)
                CheckedChanged(this, e);
        }

        protected virtual void OnAutoCheckChanged(EventArgs e)
        {
            if (AutoCheckChanged != null)
                AutoCheckChanged(this, e);
        }
    }
}
