/*
 * A titled group of checkbox-style switch buttons under a head switch. Unchecking the head
 * disables every choice, and each choice carries an int value in its Tag. ChoiceFlags combines the
 * checked values as a bit mask and ChoiceList lists them. Both read every created choice,
 * including those DefineChoices does not display. DefineChoices rebuilds the layout and disposes
 * the previous buttons.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace BRIVONOR.Lib.Gui
{
	public class MultiCheckboxControl : DialogBuilderControl
	{
		public MultiCheckboxControl(ImageButtonPainter buttonPainter)
		{
			this.mHeadButton = new SwitchButton(buttonPainter);
			this.mHeadButton.AutoCheck = true;
			this.mHeadButton.Checked = true;
			this.mHeadButton.CheckedChanged += new System.EventHandler(this.HeadButton_CheckedChanged);
			this.mHeadButton.Font = BRIVONOR.Lib.Gui.Styles.BRIVONORFont.Bold.XL;
		}
		public string Title { get { return this.mHeadButton.KeyText; } set { this.mHeadButton.KeyText = value; } }

		public bool Active { get { return this.mHeadButton.Checked; } set { this.mHeadButton.Checked = value; } }

		public int ChoiceFlags
		{
			get
			{
				int result = 0;
				foreach (SwitchButton cb in this.mCheckBoxes)
				{
					// Tags 1, 2 and 4 with the first and last checked give 1 | 4 = 5.
					if (cb.Checked)
						result |= (int)cb.Tag;
				}
				return result;
			}
			set
			{
				foreach (SwitchButton cb in this.mCheckBoxes)
					cb.Checked = (((int)cb.Tag & value) != 0);
			}
		}

		public IList<int> ChoiceList
		{
			get
			{
				Collection<int> result = new Collection<int>();
				foreach (SwitchButton cb in this.mCheckBoxes)
				{
					if (cb.Checked)
						result.Add((int)cb.Tag);
				}
				return result;
			}
			set
			{
				foreach (SwitchButton cb in this.mCheckBoxes)
					cb.Checked = value.Contains((int)cb.Tag);
			}
		}

		public void DefineChoices(int[] choiceValues, string[] choiceLabels, int rowCount, bool translate)
		{
			// Detaches the head button so it can be added to the new column.
			this.mHeadButton.ParentBlock = null;
			SwitchButton[] oldSwitchButtons = this.mCheckBoxes;
			int count = choiceLabels.Length;
			this.mCheckBoxes = new SwitchButton[count];
			using (this.NewColumn())
			{
				this.Add(this.mHeadButton);
				this.Space(10);
				this.AddLine();
				this.Space(10);
				// A rowCount of 0 puts every choice in one column.
				if (rowCount == 0)
					rowCount = count;
				int i = 0;
				using (this.NewRow())
				{
					while (i < count)
					{
						using (this.NewColumn())
						{
							// i advances for every label, but j counts only choices that take a
							// slot. A column therefore holds rowCount counted choices, with
							// skipped labels in between.
							for (int j = 0; j < rowCount && i < count; ++i)
							{
								CheckBoxImageButtonPainter ibp = new CheckBoxImageButtonPainter(BRIVONOR.Lib.Gui.Styles.BRIVONORSize.Button.Checkbox);
								SwitchButton cb = new SwitchButton(ibp);
								cb.Text = choiceLabels[i];
								cb.KeyText = (translate ? choiceLabels[i] : null);
								cb.Tag = choiceValues[i];
								cb.Checked = true;
								cb.Enabled = this.mHeadButton.Checked;
								this.mCheckBoxes[i] = cb;
								// Choices named here are still created and checked. "None" and
								// "Unknown" take no slot, while "Position", "DataMatrix" and
								// "Spectral" take a slot and spacing but are not added. All of
								// them still count in ChoiceFlags and ChoiceList.
								if (choiceLabels[i] != "None" && choiceLabels[i] != "Unknown")
								{
									if (choiceLabels[i] != "Position" && choiceLabels[i] != "DataMatrix" && choiceLabels[i] != "Spectral")
										this.Add(cb);
									this.Space(6);
									++j;
								}
							}
						}
					}
					this.Space(16);
				}
			}
			// The old buttons are disposed only after the new column is built.
			foreach (SwitchButton cb in oldSwitchButtons)
				cb.Dispose();
		}

		private void HeadButton_CheckedChanged(object sender, System.EventArgs e)
		{
			foreach (SwitchButton cb in this.mCheckBoxes)
				cb.Enabled = this.mHeadButton.Checked;
		}

		public void CheckAll(bool value)
		{
			foreach (SwitchButton cb in this.mCheckBoxes)
				cb.Checked = value;
		}

		private SwitchButton   mHeadButton;
		private SwitchButton[] mCheckBoxes = new SwitchButton[0];
	}
}
