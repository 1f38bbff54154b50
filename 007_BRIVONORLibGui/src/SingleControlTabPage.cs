using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui
{
  /// <summary>
  /// Provides a tab page that hosts exactly one dialog control of any kind.
  /// </summary>
  public class SingleControlTabPage : TabPage
  {
    /// <summary>
    /// Retrieves the preferred size of this tab page.
    /// </summary>
    /// <param name="proposedSize">This parameter is not used by the tab page.</param>
    /// <returns>The preferred size of the welded control if a control is hosted; zero size if not.</returns>
    public override Size GetPreferredSize(Size proposedSize)
    {
      // Stays 0 x 0 when no control is hosted.
      Size preferredSize = new Size();
			
			if (Controls.Count > 0)
			{
				Control control = Controls[0];
				// The hosted control is asked for its unconstrained size; proposedSize is ignored.
				preferredSize = control.GetPreferredSize(Size.Empty);
				// Padding is scaled to match the control's scaled size. For a 100 x 50 control
				// with padding 4 on every side at scale 1, the result is 108 x 58.
				preferredSize.Width += Scale(this.Padding.Horizontal);
				preferredSize.Height += Scale(this.Padding.Vertical);
			}
			
			return preferredSize;
    }

    /// <summary>
    /// Inherited callback from control.
    /// </summary>
    protected override void OnControlAdded(ControlEventArgs e)
    {
      // Count already includes the new control, so a second add is undone and then rejected.
      if (Controls.Count>1)
      {
        // Removed before throwing so the page is left hosting only its first control.
        Controls.Remove(e.Control);
        
        string text = "A SingleControlTabPage is called a SingleControlTabPage because it hosts a single control! ";
        text += "Stop adding more controls...";
        throw new InvalidOperationException(text);
      }

      // Filled so the one child always covers the page.
      e.Control.Dock = DockStyle.Fill;
      // Watches for later dock changes so Fill can be enforced.
      e.Control.DockChanged+=new EventHandler(EH_Control_DockChanged);
      
      base.OnControlAdded(e);

      
    }

    /// <summary>
    /// Inherited callback from control.
    /// </summary>
    protected override void OnControlRemoved(ControlEventArgs e)
    {
      // Unhooked so a removed control no longer triggers the dock check.
      e.Control.DockChanged -= new EventHandler(EH_Control_DockChanged);

      base.OnControlRemoved(e);
    }

		/// <summary>
		/// Inherited callback from control.
		/// </summary>
		protected override void OnEnter(EventArgs e)
		{
			if (Controls.Count > 0)
			{
				// Passes focus straight to the hosted control when the page is entered.
				Controls[0].Focus();
			}
			
			base.OnEnter(e);
		}
		
    private void EH_Control_DockChanged(object sender, EventArgs e)
    {
      Control control = (Control)sender;
      if (control.Dock!=DockStyle.Fill)
      {
        // Fill is restored before throwing, so the layout stays intact even if the exception is
        // caught.
        control.Dock = DockStyle.Fill;
        
        string text = "SingleControlTabPage forces a Control to work in docking mode 'Fill' only! ";
        text+="Do not change the docking mode. It will break the behavior of the SingleControlTabPage";
        
        throw new InvalidOperationException(text);
      }
    }

		/// <summary>
		/// When this method is called, a dialog control sets it's scale based on the global DefaultScale.
		/// The method OnScaleChanged() is then called if the scale changed. This callback chain enables
		/// composite dialog controls to configure and connect their children to the actual scale.
		/// </summary>
		public override void OnScaleChanged()
		{
			base.OnScaleChanged();
			
			if (Controls.Count > 0)
			{
				// Only a DialogControl child takes part in the scale chain; other controls are
				// left as they are.
				DialogControl cont = this.Controls[0] as DialogControl;
				if (cont != null)
					cont.OnScaleChanged();
			}
		}
  }
}
