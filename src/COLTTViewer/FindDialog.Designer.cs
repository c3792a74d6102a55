namespace COLTTViewer
{
    partial class FindDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.OKBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.FindText = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbMatchCase = new System.Windows.Forms.CheckBox();
            this.cbWholeWords = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // OKBtn
            // 
            this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKBtn.Location = new System.Drawing.Point(119, 98);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new System.Drawing.Size(75, 23);
            this.OKBtn.TabIndex = 0;
            this.OKBtn.Text = "OK";
            this.OKBtn.UseVisualStyleBackColor = true;
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(199, 98);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 1;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // FindText
            // 
            this.FindText.FormattingEnabled = true;
            this.FindText.Location = new System.Drawing.Point(39, 9);
            this.FindText.Name = "FindText";
            this.FindText.Size = new System.Drawing.Size(235, 21);
            this.FindText.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(30, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Find:";
            // 
            // cbMatchCase
            // 
            this.cbMatchCase.AutoSize = true;
            this.cbMatchCase.Location = new System.Drawing.Point(39, 37);
            this.cbMatchCase.Name = "cbMatchCase";
            this.cbMatchCase.Size = new System.Drawing.Size(100, 17);
            this.cbMatchCase.TabIndex = 4;
            this.cbMatchCase.Text = "Case sensitive?";
            this.cbMatchCase.UseVisualStyleBackColor = true;
            // 
            // cbWholeWords
            // 
            this.cbWholeWords.AutoSize = true;
            this.cbWholeWords.Location = new System.Drawing.Point(39, 61);
            this.cbWholeWords.Name = "cbWholeWords";
            this.cbWholeWords.Size = new System.Drawing.Size(124, 17);
            this.cbWholeWords.TabIndex = 5;
            this.cbWholeWords.Text = "Match whole words?";
            this.cbWholeWords.UseVisualStyleBackColor = true;
            // 
            // FindDialog
            // 
            this.AcceptButton = this.OKBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(284, 130);
            this.Controls.Add(this.cbWholeWords);
            this.Controls.Add(this.cbMatchCase);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.FindText);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OKBtn);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindDialog";
            this.Text = "Find";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button OKBtn;
        private System.Windows.Forms.Button CancelBtn;
        public System.Windows.Forms.ComboBox FindText;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.CheckBox cbMatchCase;
        public System.Windows.Forms.CheckBox cbWholeWords;
    }
}
