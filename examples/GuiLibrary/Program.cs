// One short example of the GUI control library (007): sets what a program sets for the library
// (language, units, soft keyboard) and opens a window built with it: a tab control whose first
// page holds a laid-out dialog of the library's controls, and whose second page opens the message
// box, the on-screen keyboard and a setup frame.
using System;
using System.Drawing;
using System.Windows.Forms;
using BRIVONOR.Lib.Gui;
using BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard;
using BRIVONOR.Lib.Gui.Frames;
using BRIVONOR.Lib.Gui.Localization;
using LibMessageBox = BRIVONOR.Lib.Gui.MessageBox;
using RadioButton = BRIVONOR.Lib.Gui.RadioButton;
using VScrollBar = BRIVONOR.Lib.Gui.VScrollBar;
using TabControl = BRIVONOR.Lib.Gui.TabControl;
using TabPage = BRIVONOR.Lib.Gui.TabPage;

class DemoDialog : DialogBuilderControl
{
    public DemoDialog()
    {
        using (NewColumn()) {
            AddText("Dialog laid out by DialogBuilderControl", false);
            using (NewRow()) {
                Add(new PushButton(new TextButtonPainter()) { Text = "Push" }, 90, 40);
                Space(10);
                Add(new OkButton());
                Space(10);
                Add(new CancelButton());
                Space(10);
                Add(new RadioButton(new RadioImageButtonPainter(new Size(24, 24))) { Text = "Radio", Checked = true });
                Space(10);
                Add(new SwitchButton(new CheckBoxImageButtonPainter()) { Text = "Switch" });
            }
            Space(10);
            using (NewRow(0, 1f)) {
                MultiCheckboxControl choices = new MultiCheckboxControl(new CheckBoxImageButtonPainter());
                choices.Title = "Lanes";
                choices.DefineChoices(new[] { 1, 2, 4, 8 }, new[] { "1", "2", "3", "4" }, 2, false);
                Add(choices);
                Add(new VerticalSplitter(6, Color.Gray));
                InfoBox info = new InfoBox();
                info.TitleText = "Info";
                InfoBoxItemFactory items = new InfoBoxItemFactory();
                info.Items.Add(items.CreateItem("Speed", "120 m/min"));
                info.Items.Add(items.CreateItem("Reel", "3"));
                Add(info, 150, 100, 1f, 1f);
                VScrollBar scroll = new VScrollBar();
                scroll.Maximum = 100;
                Add(scroll, 20, 100, 0f, 1f);
                Add(new VAxisScale(UnitType.LengthMeter), 50, 100, 0f, 1f);
                Bitmap picture = new Bitmap(60, 60);
                using (Graphics g = Graphics.FromImage(picture))
                    g.FillEllipse(Brushes.SteelBlue, 5, 5, 50, 50);
                Add(new BRIVONOR.Lib.Gui.PictureBox { Image = picture }, 70, 70);
            }
            Add(new LabeledControl(new TextBox { Text = "labelled text box" }) { Text = "Caption" }, 200, 60);
        }
    }
}

class DemoSetupPage : SetupPage
{
    public DemoSetupPage(string title)
    {
        Title = title;
        using (NewColumn())
            AddText("Settings of " + title, false);
    }
}

class Program
{
    [STAThread]
    static void Main()
    {
        // What a program sets for the library: its texts in English (language/ beside the exe).
        Language.Instance.SelectedLanguage = "English";
        DialogControl.LanguageInstance = Language.Instance;
        DialogControl.UnitConvertersInstance = UnitConverters.Instance;
        DialogControl.DefaultSoftKeyboard = Keyboards.CreateReducedKeyPadForm();
        DialogControl.UseSoftKeyboard = true;

        Form form = new Form { Text = "GUI library example", ClientSize = new Size(760, 460) };
        TabControl tabs = new TabControl();
        tabs.Dock = DockStyle.Fill;
        form.Controls.Add(tabs);

        TabPage dialogPage = new TabPage("Dialog");
        dialogPage.Controls.Add(new DemoDialog());
        tabs.TabPages.Add(dialogPage);

        TabPage actionsPage = new TabPage("Actions");
        FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Fill };
        Label result = new Label { AutoSize = true, Text = "Result: -" };
        System.Windows.Forms.Button message = new System.Windows.Forms.Button { Text = "Message", Size = new Size(120, 40) };
        message.Click += (s, e) => result.Text = "Result: MessageBox returned " +
            LibMessageBox.Show("Continue with the job?", "Question", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        System.Windows.Forms.Button keyboard = new System.Windows.Forms.Button { Text = "Keyboard", Size = new Size(120, 40) };
        keyboard.Click += (s, e) => {
            KeyboardForm keys = Keyboards.CreateReducedKeyPadForm();
            keys.InputFieldText = "";
            DialogResult answer = keys.ShowDialog(form);
            result.Text = "Result: keyboard returned " + answer + " with '" + keys.InputFieldText + "'";
        };
        System.Windows.Forms.Button setup = new System.Windows.Forms.Button { Text = "Setup", Size = new Size(120, 40) };
        setup.Click += (s, e) => {
            Form setupForm = new Form { Text = "Setup", ClientSize = new Size(600, 400) };
            SetupFrame frame = new SetupFrame(1);
            frame.SidePanel.AddSetupPage(new DemoSetupPage("Camera"));
            frame.SidePanel.AddSetupPage(new DemoSetupPage("Rewinder"));
            frame.Exit += (s2, e2) => setupForm.Close();
            setupForm.Controls.Add(frame);
            setupForm.ShowDialog(form);
            result.Text = "Result: setup frame closed";
        };
        actions.Controls.AddRange(new Control[] { message, keyboard, setup, result });
        actionsPage.Controls.Add(actions);
        tabs.TabPages.Add(actionsPage);

        Application.Run(form);
    }
}
