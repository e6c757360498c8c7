namespace PDim2Rigid {
	partial class Form1 {
		/// <summary>
		/// 必要なデザイナー変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
		protected override void Dispose( bool disposing ) {
			if( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナーで生成されたコード

		/// <summary>
		/// デザイナー サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディターで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.panelTool = new System.Windows.Forms.Panel();
			this.checkBoxGravity = new System.Windows.Forms.CheckBox();
			this.labelSolver = new System.Windows.Forms.Label();
			this.comboBoxSolver = new System.Windows.Forms.ComboBox();
			this.checkBoxGroups = new System.Windows.Forms.CheckBox();
			this.buttonReset = new System.Windows.Forms.Button();
			this.panelView = new System.Windows.Forms.Panel();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabelTime = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelMessage = new System.Windows.Forms.ToolStripStatusLabel();
			this.timer1 = new System.Windows.Forms.Timer( this.components );
			this.panelTool.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelTool
			// 
			this.panelTool.Controls.Add( this.checkBoxGravity );
			this.panelTool.Controls.Add( this.labelSolver );
			this.panelTool.Controls.Add( this.comboBoxSolver );
			this.panelTool.Controls.Add( this.checkBoxGroups );
			this.panelTool.Controls.Add( this.buttonReset );
			this.panelTool.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTool.Location = new System.Drawing.Point( 0, 0 );
			this.panelTool.Name = "panelTool";
			this.panelTool.Size = new System.Drawing.Size( 640, 32 );
			this.panelTool.TabIndex = 0;
			// 
			// checkBoxGravity
			// 
			this.checkBoxGravity.AutoSize = true;
			this.checkBoxGravity.Checked = true;
			this.checkBoxGravity.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxGravity.Location = new System.Drawing.Point( 8, 7 );
			this.checkBoxGravity.Name = "checkBoxGravity";
			this.checkBoxGravity.Size = new System.Drawing.Size( 64, 17 );
			this.checkBoxGravity.TabIndex = 0;
			this.checkBoxGravity.Text = "Gravity";
			this.checkBoxGravity.UseVisualStyleBackColor = true;
			this.checkBoxGravity.CheckedChanged += new System.EventHandler( this.checkBoxGravity_CheckedChanged );
			// 
			// labelSolver
			// 
			this.labelSolver.AutoSize = true;
			this.labelSolver.Location = new System.Drawing.Point( 90, 9 );
			this.labelSolver.Name = "labelSolver";
			this.labelSolver.Size = new System.Drawing.Size( 40, 13 );
			this.labelSolver.TabIndex = 1;
			this.labelSolver.Text = "Solver";
			// 
			// comboBoxSolver
			// 
			this.comboBoxSolver.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSolver.FormattingEnabled = true;
			this.comboBoxSolver.Items.AddRange( new object[] {
			"0: bodies",
			"1: groups large, small, bodies",
			"2: groups small, bodies"} );
			this.comboBoxSolver.Location = new System.Drawing.Point( 136, 5 );
			this.comboBoxSolver.Name = "comboBoxSolver";
			this.comboBoxSolver.Size = new System.Drawing.Size( 200, 21 );
			this.comboBoxSolver.TabIndex = 2;
			this.comboBoxSolver.SelectedIndexChanged += new System.EventHandler( this.comboBoxSolver_SelectedIndexChanged );
			// 
			// checkBoxGroups
			// 
			this.checkBoxGroups.AutoSize = true;
			this.checkBoxGroups.Location = new System.Drawing.Point( 352, 7 );
			this.checkBoxGroups.Name = "checkBoxGroups";
			this.checkBoxGroups.Size = new System.Drawing.Size( 64, 17 );
			this.checkBoxGroups.TabIndex = 3;
			this.checkBoxGroups.Text = "Groups";
			this.checkBoxGroups.UseVisualStyleBackColor = true;
			// 
			// buttonReset
			// 
			this.buttonReset.Location = new System.Drawing.Point( 432, 4 );
			this.buttonReset.Name = "buttonReset";
			this.buttonReset.Size = new System.Drawing.Size( 75, 23 );
			this.buttonReset.TabIndex = 4;
			this.buttonReset.Text = "Reset";
			this.buttonReset.UseVisualStyleBackColor = true;
			this.buttonReset.Click += new System.EventHandler( this.buttonReset_Click );
			// 
			// panelView
			// 
			this.panelView.BackColor = System.Drawing.Color.White;
			this.panelView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelView.Location = new System.Drawing.Point( 0, 32 );
			this.panelView.Name = "panelView";
			this.panelView.Size = new System.Drawing.Size( 640, 440 );
			this.panelView.TabIndex = 1;
			this.panelView.MouseDown += new System.Windows.Forms.MouseEventHandler( this.panelView_MouseDown );
			this.panelView.MouseMove += new System.Windows.Forms.MouseEventHandler( this.panelView_MouseMove );
			this.panelView.MouseUp += new System.Windows.Forms.MouseEventHandler( this.panelView_MouseUp );
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
			this.toolStripStatusLabelTime,
			this.toolStripStatusLabelMessage} );
			this.statusStrip1.Location = new System.Drawing.Point( 0, 472 );
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size( 640, 22 );
			this.statusStrip1.TabIndex = 2;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabelTime
			// 
			this.toolStripStatusLabelTime.Name = "toolStripStatusLabelTime";
			this.toolStripStatusLabelTime.Size = new System.Drawing.Size( 0, 17 );
			// 
			// toolStripStatusLabelMessage
			// 
			this.toolStripStatusLabelMessage.Name = "toolStripStatusLabelMessage";
			this.toolStripStatusLabelMessage.Size = new System.Drawing.Size( 0, 17 );
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 30;
			this.timer1.Tick += new System.EventHandler( this.timer1_Tick );
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 640, 494 );
			this.Controls.Add( this.panelView );
			this.Controls.Add( this.statusStrip1 );
			this.Controls.Add( this.panelTool );
			this.Name = "Form1";
			this.Text = "PDim2Rigid";
			this.panelTool.ResumeLayout( false );
			this.panelTool.PerformLayout();
			this.statusStrip1.ResumeLayout( false );
			this.statusStrip1.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion

		internal System.Windows.Forms.Panel panelTool;
		internal System.Windows.Forms.CheckBox checkBoxGravity;
		internal System.Windows.Forms.Label labelSolver;
		internal System.Windows.Forms.ComboBox comboBoxSolver;
		internal System.Windows.Forms.CheckBox checkBoxGroups;
		internal System.Windows.Forms.Button buttonReset;
		internal System.Windows.Forms.Panel panelView;
		internal System.Windows.Forms.StatusStrip statusStrip1;
		internal System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelTime;
		internal System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelMessage;
		internal System.Windows.Forms.Timer timer1;
	}
}
