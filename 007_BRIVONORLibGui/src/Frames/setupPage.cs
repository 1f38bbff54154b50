/*
 * Base panel for one page of a setup dialog. Derived pages add their own controls, and the page
 * keeps links to its SetupFrame and SetupSidePanel. Every direct child added to the page gets
 * Enter and Click handlers. The first focus or click on such a child then calls DeactivateButtons
 * on the side panel and re-enables its Cancel button. OnOk and OnCancel are virtual hooks, and the
 * base versions return true.
 */
using System;
using BRIVONOR.Lib.Gui.Styles;
using BRIVONOR.Lib.Win32.Controls;
using BRIVONOR.Lib.Gui.BRIVONORInternals;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Drawing;

namespace BRIVONOR.Lib.Gui.Frames
{
    public class SetupPage : DialogBuilderControl
    {
        /// <summary>
        /// Set once when the type is initialized, so it keeps the culture of whichever thread first
        /// used SetupPage, even if that thread's culture changes later.
        /// </summary>
        protected static readonly CultureInfo Culture = Thread.CurrentThread.CurrentCulture;
        /// <summary>
        /// A fixed 23-pixel height that derived pages can use for their text boxes.
        /// </summary>
        protected static readonly int TextBoxHeight = 23;
        #region Constructors
        public SetupPage()
        {
            this.Title = "Setup Page";
            // Pages start hidden, so a page appears only after something sets Visible.
            this.Visible = false;
            this.BackColor = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.Grey1;
            this.Font = BRIVONOR.Lib.Gui.Styles.BRIVONORFont.Bold.L;
            this.Padding = new Padding(10);
        }
        #endregion

        #region Members
        private string mTitel;
        public string Title
        {
            get
            {
                return mTitel;
            }
            set
            {
                mTitel = value;
            }
        }
        private bool mEnabled = true;
        /// <summary>
        /// Virtual so that a derived page can decide availability itself instead of using the
        /// stored flag, which starts as true.
        /// </summary>
        public virtual bool PageEnabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                mEnabled = value;
            }
        }

        private SetupFrame mFrame = null;
        public SetupFrame Frame
        {
            get
            {
                return mFrame;
            }
            set
            {
                mFrame = value;
            }
        }

        private SetupSidePanel mSidePanel = null;
        /// <summary>
        /// Gets or sets the parent side panel control. Please keep in mind that every editable control needs to 
        /// call SetupSidePanel.TextModified on text modification (only when user changes the control, 
        /// never change the control within the code).
        /// </summary>
        public SetupSidePanel SidePanel
        {
            get
            {
                return mSidePanel;
            }
            set
            {
                mSidePanel = value;
            }
        }

        /// <summary>
        /// Both hooks do nothing in the base and return true; a derived page overrides them to add
        /// its own handling and result.
        /// </summary>
        public virtual bool OnOk()
        {
            return true;
        }

        public virtual bool OnCancel()
        {
            return true;
        }
        #endregion


        #region Methods

        #region Control-Handling
        /// <summary>
        /// Both Enter and Click lead to Page_StartEditing, so moving focus into a child by keyboard
        /// counts as starting to edit, just like clicking it.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            e.Control.Enter += new EventHandler(Page_StartEditing);
            e.Control.Click += new EventHandler(Page_StartEditing);
            
            base.OnControlAdded(e);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {

            // A new delegate still removes the earlier subscription, because delegates compare
            // equal when they target the same method on the same instance.
            e.Control.Click -= new EventHandler(Page_StartEditing);
            e.Control.Enter -= new EventHandler(Page_StartEditing);

            base.OnControlRemoved(e);
        }
        
        /// <summary>
        /// SidePanel must already be set when a child first gets focus or a click, because
        /// mSidePanel is used here without a null check.
        /// </summary>
        void Page_StartEditing(object sender, EventArgs e)
        {
            if (sender is TextBlock) // workaround for own textbox
                return;
            if (sender is Label) // inner labels may be part of a bigger control, this should only be called in standalone labels
                return;

            // Cancel is enabled after DeactivateButtons, so it ends up enabled whatever that call
            // did to it.
            mSidePanel.DeactivateButtons();
            mSidePanel.CancelButton.Enabled = true;
        }
        #endregion
        #endregion
    }

}
