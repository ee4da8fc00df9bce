/*
 * Builds a fixed-size bordered panel holding two labels: a 182×30 heading with centered dark navy
 * text across the top, and a narrow 2×22 sunken label at x 26 for a description. Both labels are
 * created, placed and brought to the front of the panel's z-order in the constructor.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;


namespace ComplianceApplication
{
    class PanelEx : Panel
    {
        private Label Heading;
        private Label Description;

        public PanelEx() 
        {
            InitializeComponent();

            Heading = new Label();
            this.Description = new Label();

            Heading.Size = new System.Drawing.Size(182, 30);
            Heading.Location = new System.Drawing.Point(0, 0);

            Heading.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(64)))));
            Heading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Heading.Text = "Heading";
            Heading.Font = new System.Drawing.Font("Microsoft Sans Serif", 8);

           

            Description.Size = new System.Drawing.Size(2, 22);
            Description.Location = new System.Drawing.Point(26, 0);

            Description.ForeColor = System.Drawing.SystemColors.ControlText;
            Description.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            Description.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;

            // The 182-pixel panel width matches the heading, so the heading spans the panel edge
            // to edge.
            Size = new System.Drawing.Size(182, 184);
            BackColor = System.Drawing.SystemColors.ButtonHighlight;
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            
            this.Controls.AddRange(new Control[] { Heading, Description});

            // Make sure the label is in front
            Heading.BringToFront();
            Description.BringToFront();
        }

       
        /// <summary>
        /// Only suspends and resumes layout; every control is built in the constructor after this
        /// call.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);

        }
    }
}
