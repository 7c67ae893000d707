namespace WHTPortTesting
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.textBoxPortNumbers = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDownPortsAtATime = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDown_mSToHoldPort = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonStartStop = new System.Windows.Forms.Button();
            this.textBoxTestTotals = new System.Windows.Forms.TextBox();
            this.labelTestStatus = new System.Windows.Forms.Label();
            this.numericUpDownOpenTriesAllowed = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.checkBoxStopOnFail = new System.Windows.Forms.CheckBox();
            this.dataGridViewStatus = new System.Windows.Forms.DataGridView();
            this.numericUpDownClose_mS = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonPauseResume = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.numericUpDownDelayAfterError = new System.Windows.Forms.NumericUpDown();
            this.buttonAbout = new System.Windows.Forms.Button();
            this.buttonInfoHelp = new System.Windows.Forms.Button();
            this.checkBoxUse32FeetLib = new System.Windows.Forms.CheckBox();
            this.listBoxErrors = new System.Windows.Forms.ListBox();
            this.label7 = new System.Windows.Forms.Label();
            this.buttonErrorListToClipboard = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPortsAtATime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_mSToHoldPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOpenTriesAllowed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownClose_mS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDelayAfterError)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxPortNumbers
            // 
            this.textBoxPortNumbers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPortNumbers.Location = new System.Drawing.Point(12, 44);
            this.textBoxPortNumbers.Multiline = true;
            this.textBoxPortNumbers.Name = "textBoxPortNumbers";
            this.textBoxPortNumbers.Size = new System.Drawing.Size(758, 23);
            this.textBoxPortNumbers.TabIndex = 0;
            this.textBoxPortNumbers.Text = "1, 2, 3, 4, 5 [or] 114AH42P01, 255AG41307 (case sensitive!)";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(580, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Ports to exercise (enter COM Port numbers separated by a comma (Virtual COM Method) or device ID's (Direct Bluetooth)).";
            // 
            // numericUpDownPortsAtATime
            // 
            this.numericUpDownPortsAtATime.Location = new System.Drawing.Point(12, 90);
            this.numericUpDownPortsAtATime.Name = "numericUpDownPortsAtATime";
            this.numericUpDownPortsAtATime.Size = new System.Drawing.Size(78, 20);
            this.numericUpDownPortsAtATime.TabIndex = 2;
            this.numericUpDownPortsAtATime.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 74);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(116, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Ports to open at a time.";
            // 
            // numericUpDown_mSToHoldPort
            // 
            this.numericUpDown_mSToHoldPort.Location = new System.Drawing.Point(12, 129);
            this.numericUpDown_mSToHoldPort.Maximum = new decimal(new int[] {
            3600000,
            0,
            0,
            0});
            this.numericUpDown_mSToHoldPort.Name = "numericUpDown_mSToHoldPort";
            this.numericUpDown_mSToHoldPort.Size = new System.Drawing.Size(78, 20);
            this.numericUpDown_mSToHoldPort.TabIndex = 4;
            this.numericUpDown_mSToHoldPort.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 113);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(108, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "mS to hold port open.";
            // 
            // buttonStartStop
            // 
            this.buttonStartStop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonStartStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonStartStop.Location = new System.Drawing.Point(131, 73);
            this.buttonStartStop.Name = "buttonStartStop";
            this.buttonStartStop.Size = new System.Drawing.Size(639, 76);
            this.buttonStartStop.TabIndex = 6;
            this.buttonStartStop.Text = "Start";
            this.buttonStartStop.UseVisualStyleBackColor = true;
            this.buttonStartStop.Click += new System.EventHandler(this.buttonStartStop_Click);
            // 
            // textBoxTestTotals
            // 
            this.textBoxTestTotals.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxTestTotals.Location = new System.Drawing.Point(9, 530);
            this.textBoxTestTotals.Name = "textBoxTestTotals";
            this.textBoxTestTotals.ReadOnly = true;
            this.textBoxTestTotals.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxTestTotals.Size = new System.Drawing.Size(761, 20);
            this.textBoxTestTotals.TabIndex = 7;
            // 
            // labelTestStatus
            // 
            this.labelTestStatus.AutoSize = true;
            this.labelTestStatus.Location = new System.Drawing.Point(6, 290);
            this.labelTestStatus.Name = "labelTestStatus";
            this.labelTestStatus.Size = new System.Drawing.Size(70, 13);
            this.labelTestStatus.TabIndex = 8;
            this.labelTestStatus.Text = "Test Status: -";
            // 
            // numericUpDownOpenTriesAllowed
            // 
            this.numericUpDownOpenTriesAllowed.Location = new System.Drawing.Point(9, 267);
            this.numericUpDownOpenTriesAllowed.Name = "numericUpDownOpenTriesAllowed";
            this.numericUpDownOpenTriesAllowed.Size = new System.Drawing.Size(78, 20);
            this.numericUpDownOpenTriesAllowed.TabIndex = 10;
            this.numericUpDownOpenTriesAllowed.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 251);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(172, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Sequential Port Open tries allowed.";
            // 
            // checkBoxStopOnFail
            // 
            this.checkBoxStopOnFail.AutoSize = true;
            this.checkBoxStopOnFail.Checked = true;
            this.checkBoxStopOnFail.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxStopOnFail.Location = new System.Drawing.Point(93, 268);
            this.checkBoxStopOnFail.Name = "checkBoxStopOnFail";
            this.checkBoxStopOnFail.Size = new System.Drawing.Size(248, 17);
            this.checkBoxStopOnFail.TabIndex = 12;
            this.checkBoxStopOnFail.Text = "If all tries fail, inhibit the port from further testing.";
            this.checkBoxStopOnFail.UseVisualStyleBackColor = true;
            // 
            // dataGridViewStatus
            // 
            this.dataGridViewStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewStatus.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewStatus.Location = new System.Drawing.Point(9, 306);
            this.dataGridViewStatus.Name = "dataGridViewStatus";
            this.dataGridViewStatus.ReadOnly = true;
            this.dataGridViewStatus.Size = new System.Drawing.Size(761, 218);
            this.dataGridViewStatus.TabIndex = 13;
            // 
            // numericUpDownClose_mS
            // 
            this.numericUpDownClose_mS.Location = new System.Drawing.Point(12, 173);
            this.numericUpDownClose_mS.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDownClose_mS.Name = "numericUpDownClose_mS";
            this.numericUpDownClose_mS.Size = new System.Drawing.Size(78, 20);
            this.numericUpDownClose_mS.TabIndex = 14;
            this.numericUpDownClose_mS.Value = new decimal(new int[] {
            3000,
            0,
            0,
            0});
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 157);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(663, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "Minimum period (mS) between closing port and re-opening (Note: leaving closed for 3 sec causes Bluetooth connection to be fully dropped).";
            // 
            // buttonPauseResume
            // 
            this.buttonPauseResume.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonPauseResume.Enabled = false;
            this.buttonPauseResume.Location = new System.Drawing.Point(694, 157);
            this.buttonPauseResume.Name = "buttonPauseResume";
            this.buttonPauseResume.Size = new System.Drawing.Size(75, 23);
            this.buttonPauseResume.TabIndex = 16;
            this.buttonPauseResume.Text = "Pause";
            this.buttonPauseResume.UseVisualStyleBackColor = true;
            this.buttonPauseResume.Click += new System.EventHandler(this.buttonPauseResume_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 203);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(281, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "mS delay after port open error before re-open is attempted.";
            // 
            // numericUpDownDelayAfterError
            // 
            this.numericUpDownDelayAfterError.Location = new System.Drawing.Point(12, 219);
            this.numericUpDownDelayAfterError.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDownDelayAfterError.Name = "numericUpDownDelayAfterError";
            this.numericUpDownDelayAfterError.Size = new System.Drawing.Size(78, 20);
            this.numericUpDownDelayAfterError.TabIndex = 17;
            this.numericUpDownDelayAfterError.Value = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            // 
            // buttonAbout
            // 
            this.buttonAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAbout.Location = new System.Drawing.Point(697, 15);
            this.buttonAbout.Name = "buttonAbout";
            this.buttonAbout.Size = new System.Drawing.Size(75, 23);
            this.buttonAbout.TabIndex = 19;
            this.buttonAbout.Text = "About...";
            this.buttonAbout.UseVisualStyleBackColor = true;
            this.buttonAbout.Click += new System.EventHandler(this.buttonAbout_Click);
            // 
            // buttonInfoHelp
            // 
            this.buttonInfoHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonInfoHelp.Location = new System.Drawing.Point(616, 15);
            this.buttonInfoHelp.Name = "buttonInfoHelp";
            this.buttonInfoHelp.Size = new System.Drawing.Size(75, 23);
            this.buttonInfoHelp.TabIndex = 20;
            this.buttonInfoHelp.Text = "Info / Help...";
            this.buttonInfoHelp.UseVisualStyleBackColor = true;
            this.buttonInfoHelp.Click += new System.EventHandler(this.buttonInfoHelp_Click);
            // 
            // checkBoxUse32FeetLib
            // 
            this.checkBoxUse32FeetLib.AutoSize = true;
            this.checkBoxUse32FeetLib.Location = new System.Drawing.Point(12, 8);
            this.checkBoxUse32FeetLib.Name = "checkBoxUse32FeetLib";
            this.checkBoxUse32FeetLib.Size = new System.Drawing.Size(470, 17);
            this.checkBoxUse32FeetLib.TabIndex = 21;
            this.checkBoxUse32FeetLib.Text = "Comms method (unchecked = virtual com port, checked = use 32feet library (Direct Bluetooth))";
            this.checkBoxUse32FeetLib.UseVisualStyleBackColor = true;
            // 
            // listBoxErrors
            // 
            this.listBoxErrors.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxErrors.FormattingEnabled = true;
            this.listBoxErrors.Location = new System.Drawing.Point(347, 200);
            this.listBoxErrors.Name = "listBoxErrors";
            this.listBoxErrors.Size = new System.Drawing.Size(422, 95);
            this.listBoxErrors.TabIndex = 22;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(344, 182);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(53, 13);
            this.label7.TabIndex = 23;
            this.label7.Text = "Error list...";
            // 
            // buttonErrorListToClipboard
            // 
            this.buttonErrorListToClipboard.Location = new System.Drawing.Point(400, 175);
            this.buttonErrorListToClipboard.Name = "buttonErrorListToClipboard";
            this.buttonErrorListToClipboard.Size = new System.Drawing.Size(189, 22);
            this.buttonErrorListToClipboard.TabIndex = 24;
            this.buttonErrorListToClipboard.Text = "Copy entire error list to clipboard";
            this.buttonErrorListToClipboard.UseVisualStyleBackColor = true;
            this.buttonErrorListToClipboard.Click += new System.EventHandler(this.buttonErrorListToClipboard_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.buttonErrorListToClipboard);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.listBoxErrors);
            this.Controls.Add(this.checkBoxUse32FeetLib);
            this.Controls.Add(this.buttonInfoHelp);
            this.Controls.Add(this.buttonAbout);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.numericUpDownDelayAfterError);
            this.Controls.Add(this.buttonPauseResume);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.numericUpDownClose_mS);
            this.Controls.Add(this.dataGridViewStatus);
            this.Controls.Add(this.checkBoxStopOnFail);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.numericUpDownOpenTriesAllowed);
            this.Controls.Add(this.labelTestStatus);
            this.Controls.Add(this.textBoxTestTotals);
            this.Controls.Add(this.buttonStartStop);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDown_mSToHoldPort);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numericUpDownPortsAtATime);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxPortNumbers);
            this.Name = "Form1";
            this.Text = "Tortavik - COM Port Open / Close Testing...";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPortsAtATime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_mSToHoldPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOpenTriesAllowed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownClose_mS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDelayAfterError)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxPortNumbers;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDownPortsAtATime;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDown_mSToHoldPort;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonStartStop;
        private System.Windows.Forms.TextBox textBoxTestTotals;
        private System.Windows.Forms.Label labelTestStatus;
        private System.Windows.Forms.NumericUpDown numericUpDownOpenTriesAllowed;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox checkBoxStopOnFail;
        private System.Windows.Forms.DataGridView dataGridViewStatus;
        private System.Windows.Forms.NumericUpDown numericUpDownClose_mS;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button buttonPauseResume;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown numericUpDownDelayAfterError;
        private System.Windows.Forms.Button buttonAbout;
        private System.Windows.Forms.Button buttonInfoHelp;
        private System.Windows.Forms.CheckBox checkBoxUse32FeetLib;
        private System.Windows.Forms.ListBox listBoxErrors;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button buttonErrorListToClipboard;
    }
}
