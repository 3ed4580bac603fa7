using System;
using System.Windows.Forms;
using System.Resources;  // Use to add support for translations

namespace EvneRio
{
    /// <summary>
    /// Asks the user for one answer (the PIN-code).
    /// </summary>
    public class InputBox : System.Windows.Forms.Form
    {
        private MainMenu mainMenu;
        private MenuItem menuItem_OK;
        private MenuItem menuItem_Cancel;
        private Label label_Question;
        private TextBox textBox_Answer;

        /// <summary>
        /// Setup form.
        /// </summary>
        public InputBox()
        {
            InitializeComponent();

            ResourceManager stringResource = new ResourceManager("EvneRio.Properties.Resources", this.GetType().Assembly);
            this.Text = stringResource.GetString("String_Title");
            this.menuItem_OK.Text = stringResource.GetString("String_OK");
            this.menuItem_Cancel.Text = stringResource.GetString("String_Cancel");
        }

        /// <summary>
        /// Question shown to the user.
        /// </summary>
        public string Question
        {
            get { return label_Question.Text; }
            set { label_Question.Text = value; }
        }

        /// <summary>
        /// Answer typed by the user.
        /// </summary>
        public string Answer
        {
            get { return textBox_Answer.Text; }
            set { textBox_Answer.Text = value; }
        }

        private void menuItem_OK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void menuItem_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer needed function. Not self modified code.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItem_OK = new System.Windows.Forms.MenuItem();
            this.menuItem_Cancel = new System.Windows.Forms.MenuItem();
            this.label_Question = new System.Windows.Forms.Label();
            this.textBox_Answer = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            this.mainMenu.MenuItems.Add(this.menuItem_OK);
            this.mainMenu.MenuItems.Add(this.menuItem_Cancel);
            this.menuItem_OK.Click += new System.EventHandler(this.menuItem_OK_Click);
            this.menuItem_Cancel.Click += new System.EventHandler(this.menuItem_Cancel_Click);

            this.label_Question.Bounds = new System.Drawing.Rectangle(10, 20, 220, 20);
            this.label_Question.Name = "label_Question";

            this.textBox_Answer.Bounds = new System.Drawing.Rectangle(10, 45, 220, 21);
            this.textBox_Answer.Name = "textBox_Answer";
            this.textBox_Answer.PasswordChar = '*';

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 100);

            this.Controls.Add(this.textBox_Answer);
            this.Controls.Add(this.label_Question);
            this.Menu = this.mainMenu;

            this.Name = "InputBox";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
