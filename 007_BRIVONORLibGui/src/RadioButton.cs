/*
 * A button that looks pressed while checked and keeps that look across clicks. A click checks it,
 * and checking unchecks every other RadioButton directly in the same parent, so those siblings act
 * as one group.
 */
using System;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui
{
	public class RadioButton : Button
	{
		private bool mChecked;
		
		public event EventHandler CheckedChanged;

        public RadioButton(ButtonPainter painter)
            : base(painter)
		{
			mChecked = false;
			Click += new EventHandler(EH_Click);
		}

		public bool Checked
		{
			get { return mChecked; }
			set { SetCheck(value); }
		}

		protected override bool Pressed
		{
			get { return mChecked; }
		}

		private void EH_Click(object sender, EventArgs e)
		{
			SetCheck(true);
		}

		private void SetCheck(bool check)
		{
			// Equal values do nothing, which stops the chain when siblings are unchecked and
			// avoids duplicate CheckedChanged events.
			if (mChecked != check)
			{
				if (Parent != null)
				{
					if (check)
					{
						foreach (Control control in Parent.Controls)
						{
							if (control is RadioButton && control != this)
							{
								RadioButton radioButton = (RadioButton)control;
								radioButton.Checked = false;
							}
						}
					}
				}

				mChecked = check;
				OnCheckedChanged(EventArgs.Empty);
				this.Invalidate();
			}
		}

		protected virtual void OnCheckedChanged(EventArgs e)
		{
			if (CheckedChanged != null)
			{
				CheckedChanged(this, e);
			}
		}
	}
}
