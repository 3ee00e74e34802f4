using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

namespace ObvaRo.Gui
{
    public class AboutBox : Form
    {
        private Button okButton;
        private Label titleLabel;
        private Label descLabel;
        private Label versionLabel;
        private Label copyrightLabel;
        protected GroupBox groupBox;
        private PictureBox pictureBox1;
        private readonly Container components;

        public AboutBox(Assembly assembly) : this(assembly, null)
        {
        }
        
        public AboutBox(Assembly assembly, string title)
        {
            InitializeComponent();
            MaximizeBox = false;
            // With no title argument, the first AssemblyTitleAttribute is used; if the assembly
            // has none, titleLabel keeps its "Title" placeholder and the window caption is left
            // unset.
            if ( title == null )
            {
                var titles = (AssemblyTitleAttribute[]) assembly.GetCustomAttributes( typeof(AssemblyTitleAttribute), true );
                if ( titles.Length > 0 )
                {
                    titleLabel.Text = titles[0].Title;
                    Text = "About " + titleLabel.Text;
                }
            }
            else
            {
                titleLabel.Text = title;
                Text = "About " + titleLabel.Text;
            }
            versionLabel.Text = string.Format( "Version: {0}", assembly.GetName().Version );
            var descs = (AssemblyDescriptionAttribute[]) assembly.GetCustomAttributes( typeof(AssemblyDescriptionAttribute), true );
            if ( descs.Length > 0 )
            {
                descLabel.Text = descs[0].Description;
            }
            var copys = (AssemblyCopyrightAttribute[]) assembly.GetCustomAttributes( typeof(AssemblyCopyrightAttribute), true );
            if ( copys.Length > 0 )
            {
                copyrightLabel.Text = copys[0].Copyright;
            }
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                components?.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            okButton = new System.Windows.Forms.Button();
            titleLabel = new System.Windows.Forms.Label();
            descLabel = new System.Windows.Forms.Label();
            versionLabel = new System.Windows.Forms.Label();
            copyrightLabel = new System.Windows.Forms.Label();
            groupBox = new System.Windows.Forms.GroupBox();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            groupBox.SuspendLayout();
            ((ISupportInitialize)(pictureBox1)).BeginInit();
            SuspendLayout();
            // 
            // okButton
            // 
            okButton.Anchor =  AnchorStyles.Bottom|AnchorStyles.Right;
            okButton.FlatStyle = FlatStyle.System;
            okButton.Location = new System.Drawing.Point(228, 230);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(86, 24);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.Click += OkButtonClick;
            // 
            // titleLabel
            // 
            titleLabel.Anchor =  AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            titleLabel.Location = new System.Drawing.Point(19, 21);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new System.Drawing.Size(266, 19);
            titleLabel.TabIndex = 2;
            titleLabel.Text = "Title";
            titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // descLabel
            // 
            descLabel.Anchor =  AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            descLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            descLabel.Location = new System.Drawing.Point(10, 10);
            descLabel.Name = "descLabel";
            descLabel.Size = new System.Drawing.Size(309, 20);
            descLabel.TabIndex = 3;
            descLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // versionLabel
            // 
            versionLabel.Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            versionLabel.Location = new System.Drawing.Point(19, 39);
            versionLabel.Name = "versionLabel";
            versionLabel.Size = new System.Drawing.Size(266, 20);
            versionLabel.TabIndex = 4;
            versionLabel.Text = "Version";
            versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // copyrightLabel
            // 
            copyrightLabel.Anchor =  AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            copyrightLabel.Location = new System.Drawing.Point(19, 59);
            copyrightLabel.Name = "copyrightLabel";
            copyrightLabel.Size = new System.Drawing.Size(266, 20);
            copyrightLabel.TabIndex = 5;
            copyrightLabel.Text = "Copyright";
            copyrightLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox
            // 
            groupBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            groupBox.Controls.Add(titleLabel);
            groupBox.Controls.Add(versionLabel);
            groupBox.Controls.Add(copyrightLabel);
            groupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            groupBox.Location = new System.Drawing.Point(10, 127);
            groupBox.Name = "groupBox";
            groupBox.Size = new System.Drawing.Size(309, 90);
            groupBox.TabIndex = 6;
            groupBox.TabStop = false;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            pictureBox1.Location = new System.Drawing.Point(36, 50);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(254, 65);
            pictureBox1.TabIndex = 7;
            pictureBox1.TabStop = false;
            // 
            // AboutBox
            // 
            AutoScaleBaseSize = new System.Drawing.Size(6, 16);
            ClientSize = new System.Drawing.Size(326, 266);
            Controls.Add(pictureBox1);
            Controls.Add(groupBox);
            Controls.Add(descLabel);
            Controls.Add(okButton);
            Font = new System.Drawing.Font("Segoe UI", 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "AboutBox";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            groupBox.ResumeLayout(false);
            ((ISupportInitialize)(pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
