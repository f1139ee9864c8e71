/*
 * A message dialog with a borderless text area, an icon box, a hidden panel for extra controls and
 * a centered row of buttons. Each constructor builds the child controls first, then sets the
 * message and caption, optionally swaps the OK button for the caller's buttons, and lastly hooks
 * each button in the button panel so a click closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuavaVik
{
#pragma warning disable 1591
    public class DialogForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox DialogIcon;
        private System.Windows.Forms.Panel DialogButtonPanel;
        private System.Windows.Forms.Button DialogDefaultButton;
        private System.Windows.Forms.RichTextBox DialogText;
        private System.Windows.Forms.Panel controlPanel;

        /// <summary>
        /// Keeps the designer's placeholder message and caption.
        /// </summary>
        public DialogForm()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
            InitializeForm();
        }

        public DialogForm(string DialogMessage)
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
            DialogText.Text = DialogMessage;
            // Clears the designer caption, so the title bar is blank.
            this.Text = "";
            InitializeForm();
        }

        public DialogForm(string DialogMessage, string DialogCaption)
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
            DialogText.Text = DialogMessage;
            Text = DialogCaption;
            InitializeForm();
        }

        /// <summary>
        /// Null buttons leave the panel with only the hidden OK button. Otherwise buttons are
        /// placed left to right with 15 pixels between them; two 91-wide buttons get Left 5 and
        /// 111, the panel width becomes 217 and, in the 360-wide client area, it is centered at
        /// (360 - 217) / 2 = 71.
        /// </summary>
        public DialogForm(string DialogMessage, string DialogCaption, Button[] buttons)
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
            DialogText.Text = DialogMessage;
            Text = DialogCaption;
            DialogDefaultButton.Enabled = false;
            DialogDefaultButton.Visible = false;
            int x = 5;
            if (buttons != null)
            {
                foreach (Button b in buttons)
                {
                    b.Left = x;
                    DialogButtonPanel.Controls.Add(b);
                    x += (b.Width + 15);
                }
                DialogButtonPanel.Width = x;
                DialogButtonPanel.Left = (this.ClientSize.Width - DialogButtonPanel.Width) / 2;
            }
            InitializeForm();
        }

        /// <summary>
        /// A width or height below 100 becomes 200, not 100; w = 80 gives a 200-wide form with a
        /// 100-wide text area.
        /// </summary>
        public void changeDialogDims(int w, int h)
        {
            if (w < 100) { w = 200; }
            if (h < 100) { h = 200; }
            Width = w;
            DialogText.Width = w - 100;
            Height = h;
            DialogText.Height = h - 125;
            DialogButtonPanel.Top = h - 100;
        }

        private void InitializeForm()
        {
            // With the designer sizes this centers the OK button at (336 - 91) / 2 = 122.
            DialogDefaultButton.Left = (DialogButtonPanel.ClientSize.Width - DialogDefaultButton.Width) / 2;
            // On a form shown with ShowDialog, clicking a button with a DialogResult closes the
            // form; MapButtons closes it for the caller's buttons and a modeless form too.
            DialogDefaultButton.DialogResult = DialogResult.OK;
            MapButtons();
        }

        /// <summary>
        /// Controls added here are not wired by MapButtons, so their clicks do not close the form.
        /// </summary>
        public void AddToPanel(Control c) {
            controlPanel.Visible = true;
            controlPanel.Controls.Add(c);
        }
     
        private void MapButtons()
        {
            // The buttons, the caller's and the default one, sit in the button panel.
            foreach (Control c in DialogButtonPanel.Controls)
            {
                if (c is Button)
                {
                    ((Button)c).Click += new EventHandler(ButtonClick);
                }
            }
        }

        /// <summary>
        /// Every wired button closes the form, whichever was clicked.
        /// </summary>
        private void ButtonClick(object sender, System.EventArgs e)
        {
            Close();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogForm));
            this.DialogIcon = new System.Windows.Forms.PictureBox();
            this.DialogButtonPanel = new System.Windows.Forms.Panel();
            this.DialogDefaultButton = new System.Windows.Forms.Button();
            this.DialogText = new System.Windows.Forms.RichTextBox();
            this.controlPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.DialogIcon)).BeginInit();
            this.DialogButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // DialogIcon
            // 
            this.DialogIcon.Location = new System.Drawing.Point(2, 12);
            this.DialogIcon.Name = "DialogIcon";
            this.DialogIcon.Size = new System.Drawing.Size(50, 50);
            this.DialogIcon.TabIndex = 1;
            this.DialogIcon.TabStop = false;
            // 
            // DialogButtonPanel
            // 
            this.DialogButtonPanel.Controls.Add(this.DialogDefaultButton);
            this.DialogButtonPanel.Location = new System.Drawing.Point(12, 153);
            this.DialogButtonPanel.Name = "DialogButtonPanel";
            this.DialogButtonPanel.Size = new System.Drawing.Size(336, 48);
            this.DialogButtonPanel.TabIndex = 2;
            // 
            // DialogDefaultButton
            // 
            this.DialogDefaultButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.DialogDefaultButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DialogDefaultButton.Location = new System.Drawing.Point(6, 8);
            this.DialogDefaultButton.Name = "DialogDefaultButton";
            this.DialogDefaultButton.Size = new System.Drawing.Size(91, 32);
            this.DialogDefaultButton.TabIndex = 0;
            this.DialogDefaultButton.Text = "OK";
            this.DialogDefaultButton.UseVisualStyleBackColor = true;
            // 
            // DialogText
            // 
            this.DialogText.BackColor = System.Drawing.SystemColors.Control;
            this.DialogText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DialogText.Location = new System.Drawing.Point(67, 12);
            this.DialogText.Name = "DialogText";
            this.DialogText.Size = new System.Drawing.Size(281, 135);
            this.DialogText.TabIndex = 3;
            this.DialogText.Text = "dialog text";
            // 
            // controlPanel
            // 
            this.controlPanel.Location = new System.Drawing.Point(12, 99);
            this.controlPanel.Name = "controlPanel";
            this.controlPanel.Size = new System.Drawing.Size(336, 48);
            this.controlPanel.TabIndex = 3;
            this.controlPanel.Visible = false;
            // 
            // DialogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 212);
            this.ControlBox = false;
            this.Controls.Add(this.controlPanel);
            this.Controls.Add(this.DialogText);
            this.Controls.Add(this.DialogButtonPanel);
            this.Controls.Add(this.DialogIcon);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DialogForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DialogForm";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.DialogIcon)).EndInit();
            this.DialogButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
#pragma warning restore 1591
}
