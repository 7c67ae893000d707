namespace OrbitDotNETCSharpExample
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.bWCM_ReadNormal = new System.Windows.Forms.Button();
            this.bResetZero = new System.Windows.Forms.Button();
            this.bZeroReadings = new System.Windows.Forms.Button();
            this.bDynamic2 = new System.Windows.Forms.Button();
            this.bListModules = new System.Windows.Forms.Button();
            this.bReadBurst = new System.Windows.Forms.Button();
            this.bDynamicRead = new System.Windows.Forms.Button();
            this.bReadInCounts = new System.Windows.Forms.Button();
            this.bReadInUnits = new System.Windows.Forms.Button();
            this.bPing = new System.Windows.Forms.Button();
            this.bNotifyAdd = new System.Windows.Forms.Button();
            this.bFindHotSwappable = new System.Windows.Forms.Button();
            this.bDisconnect = new System.Windows.Forms.Button();
            this.bConnect = new System.Windows.Forms.Button();
            this.tbOutput = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.bClose = new System.Windows.Forms.Button();
            this.bWCM_ReadTagged = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.bWCM_ReadTagged);
            this.panel1.Controls.Add(this.bWCM_ReadNormal);
            this.panel1.Controls.Add(this.bResetZero);
            this.panel1.Controls.Add(this.bZeroReadings);
            this.panel1.Controls.Add(this.bDynamic2);
            this.panel1.Controls.Add(this.bListModules);
            this.panel1.Controls.Add(this.bReadBurst);
            this.panel1.Controls.Add(this.bDynamicRead);
            this.panel1.Controls.Add(this.bReadInCounts);
            this.panel1.Controls.Add(this.bReadInUnits);
            this.panel1.Controls.Add(this.bPing);
            this.panel1.Controls.Add(this.bNotifyAdd);
            this.panel1.Controls.Add(this.bFindHotSwappable);
            this.panel1.Controls.Add(this.bDisconnect);
            this.panel1.Controls.Add(this.bConnect);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(122, 799);
            this.panel1.TabIndex = 0;
            // 
            // bWCM_ReadNormal
            // 
            this.bWCM_ReadNormal.Location = new System.Drawing.Point(3, 481);
            this.bWCM_ReadNormal.Name = "bWCM_ReadNormal";
            this.bWCM_ReadNormal.Size = new System.Drawing.Size(113, 23);
            this.bWCM_ReadNormal.TabIndex = 4;
            this.bWCM_ReadNormal.Text = "WCM Read Normal";
            this.bWCM_ReadNormal.UseVisualStyleBackColor = true;
            this.bWCM_ReadNormal.Click += new System.EventHandler(this.bWCM_ReadNormal_Click);
            // 
            // bResetZero
            // 
            this.bResetZero.Location = new System.Drawing.Point(3, 424);
            this.bResetZero.Name = "bResetZero";
            this.bResetZero.Size = new System.Drawing.Size(118, 23);
            this.bResetZero.TabIndex = 12;
            this.bResetZero.Text = "Reset Zero";
            this.bResetZero.UseVisualStyleBackColor = true;
            this.bResetZero.Click += new System.EventHandler(this.bResetZero_Click);
            // 
            // bZeroReadings
            // 
            this.bZeroReadings.Location = new System.Drawing.Point(3, 395);
            this.bZeroReadings.Name = "bZeroReadings";
            this.bZeroReadings.Size = new System.Drawing.Size(118, 23);
            this.bZeroReadings.TabIndex = 11;
            this.bZeroReadings.Text = "Zero Readings";
            this.bZeroReadings.UseVisualStyleBackColor = true;
            this.bZeroReadings.Click += new System.EventHandler(this.bZeroReadings_Click);
            // 
            // bDynamic2
            // 
            this.bDynamic2.Location = new System.Drawing.Point(2, 324);
            this.bDynamic2.Name = "bDynamic2";
            this.bDynamic2.Size = new System.Drawing.Size(118, 23);
            this.bDynamic2.TabIndex = 10;
            this.bDynamic2.Text = "100 Dynamic2 Reads";
            this.bDynamic2.UseVisualStyleBackColor = true;
            this.bDynamic2.Click += new System.EventHandler(this.bDynamic2_Click);
            // 
            // bListModules
            // 
            this.bListModules.Location = new System.Drawing.Point(3, 75);
            this.bListModules.Name = "bListModules";
            this.bListModules.Size = new System.Drawing.Size(118, 23);
            this.bListModules.TabIndex = 9;
            this.bListModules.Text = "List Modules";
            this.bListModules.UseVisualStyleBackColor = true;
            this.bListModules.Click += new System.EventHandler(this.bListModules_Click);
            // 
            // bReadBurst
            // 
            this.bReadBurst.Location = new System.Drawing.Point(2, 350);
            this.bReadBurst.Name = "bReadBurst";
            this.bReadBurst.Size = new System.Drawing.Size(118, 23);
            this.bReadBurst.TabIndex = 8;
            this.bReadBurst.Text = "Read Burst";
            this.bReadBurst.UseVisualStyleBackColor = true;
            this.bReadBurst.Click += new System.EventHandler(this.bReadBurst_Click);
            // 
            // bDynamicRead
            // 
            this.bDynamicRead.Location = new System.Drawing.Point(2, 298);
            this.bDynamicRead.Name = "bDynamicRead";
            this.bDynamicRead.Size = new System.Drawing.Size(118, 23);
            this.bDynamicRead.TabIndex = 7;
            this.bDynamicRead.Text = "100 Dynamic Reads";
            this.bDynamicRead.UseVisualStyleBackColor = true;
            this.bDynamicRead.Click += new System.EventHandler(this.bDynamicRead_Click);
            // 
            // bReadInCounts
            // 
            this.bReadInCounts.Location = new System.Drawing.Point(2, 225);
            this.bReadInCounts.Name = "bReadInCounts";
            this.bReadInCounts.Size = new System.Drawing.Size(118, 23);
            this.bReadInCounts.TabIndex = 6;
            this.bReadInCounts.Text = "Read in Counts";
            this.bReadInCounts.UseVisualStyleBackColor = true;
            this.bReadInCounts.Click += new System.EventHandler(this.bReadInCounts_Click);
            // 
            // bReadInUnits
            // 
            this.bReadInUnits.Location = new System.Drawing.Point(2, 199);
            this.bReadInUnits.Name = "bReadInUnits";
            this.bReadInUnits.Size = new System.Drawing.Size(118, 23);
            this.bReadInUnits.TabIndex = 5;
            this.bReadInUnits.Text = "Read in Units";
            this.bReadInUnits.UseVisualStyleBackColor = true;
            this.bReadInUnits.Click += new System.EventHandler(this.bReadInUnits_Click);
            // 
            // bPing
            // 
            this.bPing.Location = new System.Drawing.Point(2, 153);
            this.bPing.Name = "bPing";
            this.bPing.Size = new System.Drawing.Size(118, 23);
            this.bPing.TabIndex = 4;
            this.bPing.Text = "Ping Network";
            this.bPing.UseVisualStyleBackColor = true;
            this.bPing.Click += new System.EventHandler(this.bPing_Click);
            // 
            // bNotifyAdd
            // 
            this.bNotifyAdd.Location = new System.Drawing.Point(2, 127);
            this.bNotifyAdd.Name = "bNotifyAdd";
            this.bNotifyAdd.Size = new System.Drawing.Size(118, 23);
            this.bNotifyAdd.TabIndex = 3;
            this.bNotifyAdd.Text = "Notify Add";
            this.bNotifyAdd.UseVisualStyleBackColor = true;
            this.bNotifyAdd.Click += new System.EventHandler(this.bNotifyAdd_Click);
            // 
            // bFindHotSwappable
            // 
            this.bFindHotSwappable.Location = new System.Drawing.Point(2, 101);
            this.bFindHotSwappable.Name = "bFindHotSwappable";
            this.bFindHotSwappable.Size = new System.Drawing.Size(118, 23);
            this.bFindHotSwappable.TabIndex = 2;
            this.bFindHotSwappable.Text = "Find Hot Swappable";
            this.bFindHotSwappable.UseVisualStyleBackColor = true;
            this.bFindHotSwappable.Click += new System.EventHandler(this.bFindHotSwappable_Click);
            // 
            // bDisconnect
            // 
            this.bDisconnect.Location = new System.Drawing.Point(3, 29);
            this.bDisconnect.Name = "bDisconnect";
            this.bDisconnect.Size = new System.Drawing.Size(118, 23);
            this.bDisconnect.TabIndex = 1;
            this.bDisconnect.Text = "Disconnect from Orbit";
            this.bDisconnect.UseVisualStyleBackColor = true;
            this.bDisconnect.Click += new System.EventHandler(this.bDisconnect_Click);
            // 
            // bConnect
            // 
            this.bConnect.Location = new System.Drawing.Point(3, 3);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(118, 23);
            this.bConnect.TabIndex = 0;
            this.bConnect.Text = "Connect to Orbit";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.bConnect_Click);
            // 
            // tbOutput
            // 
            this.tbOutput.BackColor = System.Drawing.Color.DimGray;
            this.tbOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbOutput.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.tbOutput.Location = new System.Drawing.Point(5, 5);
            this.tbOutput.Multiline = true;
            this.tbOutput.Name = "tbOutput";
            this.tbOutput.ReadOnly = true;
            this.tbOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbOutput.Size = new System.Drawing.Size(774, 760);
            this.tbOutput.TabIndex = 1;
            this.tbOutput.WordWrap = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tbOutput);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(122, 0);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(5);
            this.panel2.Size = new System.Drawing.Size(784, 770);
            this.panel2.TabIndex = 2;
            // 
            // panel3
            // 
            this.panel3.AutoSize = true;
            this.panel3.Controls.Add(this.bClose);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(122, 770);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(784, 29);
            this.panel3.TabIndex = 3;
            // 
            // bClose
            // 
            this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bClose.Location = new System.Drawing.Point(731, 3);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(50, 23);
            this.bClose.TabIndex = 7;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // bWCM_ReadTagged
            // 
            this.bWCM_ReadTagged.Location = new System.Drawing.Point(2, 510);
            this.bWCM_ReadTagged.Name = "bWCM_ReadTagged";
            this.bWCM_ReadTagged.Size = new System.Drawing.Size(113, 23);
            this.bWCM_ReadTagged.TabIndex = 13;
            this.bWCM_ReadTagged.Text = "WCM Read Tagged";
            this.bWCM_ReadTagged.UseVisualStyleBackColor = true;
            this.bWCM_ReadTagged.Click += new System.EventHandler(this.bWCM_ReadTagged_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(800, 600);
            this.ClientSize = new System.Drawing.Size(906, 799);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "Form1";
            this.Text = "Orbit3 C# Example (510442) V1.0.0.3";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox tbOutput;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button bDisconnect;
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.Button bDynamicRead;
        private System.Windows.Forms.Button bReadInCounts;
        private System.Windows.Forms.Button bReadInUnits;
        private System.Windows.Forms.Button bPing;
        private System.Windows.Forms.Button bNotifyAdd;
        private System.Windows.Forms.Button bFindHotSwappable;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.Button bReadBurst;
        private System.Windows.Forms.Button bListModules;
        private System.Windows.Forms.Button bDynamic2;
        private System.Windows.Forms.Button bZeroReadings;
        private System.Windows.Forms.Button bResetZero;
        private System.Windows.Forms.Button bWCM_ReadNormal;
        private System.Windows.Forms.Button bWCM_ReadTagged;

    }

}
