/*
 * A fixed-size modal dialog that collects a description and a file extension for a new document
 * type, without checking or storing them. The caller reads the two public text boxes after
 * ShowDialog returns OK. The Save button or Enter gives OK, and the Close button or Escape gives
 * Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace App.Archive {
	public class AddDocumentTypeForm : System.Windows.Forms.Form {
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.Label extensionLabel;
		private System.Windows.Forms.TextBox infoTextBox;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button closeButton;
		public System.Windows.Forms.TextBox DescriptionTextBox;
		public System.Windows.Forms.TextBox ExtensionTextBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components=null;

		public AddDocumentTypeForm() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources=new System.Resources.ResourceManager(typeof(AddDocumentTypeForm));
			this.descriptionLabel=new System.Windows.Forms.Label();
			this.extensionLabel=new System.Windows.Forms.Label();
			this.DescriptionTextBox=new System.Windows.Forms.TextBox();
			this.ExtensionTextBox=new System.Windows.Forms.TextBox();
			this.infoTextBox=new System.Windows.Forms.TextBox();
			this.saveButton=new System.Windows.Forms.Button();
			this.closeButton=new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.descriptionLabel.Location=new System.Drawing.Point(16, 88);
			this.descriptionLabel.Name="label1";
			this.descriptionLabel.Size=new System.Drawing.Size(112, 23);
			this.descriptionLabel.TabIndex=0;
			this.descriptionLabel.Text="Description";
			// 
			// label2
			// 
			this.extensionLabel.Location=new System.Drawing.Point(16, 120);
			this.extensionLabel.Name="label2";
			this.extensionLabel.Size=new System.Drawing.Size(112, 23);
			this.extensionLabel.TabIndex=1;
			this.extensionLabel.Text="File Extension";
			// 
			// descriptionTextBox
			// 
			this.DescriptionTextBox.Location=new System.Drawing.Point(144, 88);
			this.DescriptionTextBox.Name="descriptionTextBox";
			this.DescriptionTextBox.Size=new System.Drawing.Size(144, 22);
			this.DescriptionTextBox.TabIndex=0;
			this.DescriptionTextBox.Text="";
			// 
			// extensionTextBox
			// 
			this.ExtensionTextBox.Location=new System.Drawing.Point(144, 120);
			this.ExtensionTextBox.Name="extensionTextBox";
			this.ExtensionTextBox.Size=new System.Drawing.Size(56, 22);
			this.ExtensionTextBox.TabIndex=1;
			this.ExtensionTextBox.Text="";
			// 
			// textBox3
			// 
			this.infoTextBox.BorderStyle=System.Windows.Forms.BorderStyle.None;
			this.infoTextBox.Font=new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.infoTextBox.Location=new System.Drawing.Point(16, 16);
			this.infoTextBox.Multiline=true;
			this.infoTextBox.Name="textBox3";
			this.infoTextBox.ReadOnly=true;
			this.infoTextBox.Size=new System.Drawing.Size(264, 48);
			this.infoTextBox.TabIndex=4;
			this.infoTextBox.TabStop=false;
			this.infoTextBox.Text="Enter below the details of the new document type that you want to add to your docume"+
				"nt list";
			// 
			// saveButton
			// 
			this.saveButton.Location=new System.Drawing.Point(8, 176);
			this.saveButton.Name="saveButton";
			this.saveButton.TabIndex=2;
			this.saveButton.Text="Save";
			this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult=System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location=new System.Drawing.Point(216, 176);
			this.closeButton.Name="closeButton";
			this.closeButton.TabIndex=3;
			this.closeButton.Text="Close";
			this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// DocTypeForm
			// 
			this.AcceptButton=this.saveButton;
			this.AutoScaleBaseSize=new System.Drawing.Size(6, 15);
			this.CancelButton=this.closeButton;
			this.ClientSize=new System.Drawing.Size(294, 204);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.infoTextBox);
			this.Controls.Add(this.ExtensionTextBox);
			this.Controls.Add(this.DescriptionTextBox);
			this.Controls.Add(this.extensionLabel);
			this.Controls.Add(this.descriptionLabel);
			this.Font=new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox=false;
			this.MinimizeBox=false;
			this.Name = "DocTypeForm";
			this.StartPosition=System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text="Add Document Type";
			this.ResumeLayout(false);

		}
		#endregion

		private void CloseButton_Click(object sender, System.EventArgs e) {
			DialogResult=DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Setting DialogResult to OK is the only signal the caller acts on, so an empty
		/// description or extension is still returned as entered.
		/// </summary>
		private void SaveButton_Click(object sender, System.EventArgs e) {
			DialogResult=DialogResult.OK;
			Close();
		}
	}
}
