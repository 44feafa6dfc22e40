using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

partial class SplashForm
{
    #region Fields
    private IContainer components;
    private PictureBox picLogo;
    private Label lblProduct;
    private Label lblSummary;
    private Label lblDetail;
    #endregion

    #region Methods
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.picLogo = new PictureBox();
        this.lblProduct = new Label();
        this.lblSummary = new Label();
        this.lblDetail = new Label();
        ((ISupportInitialize)(this.picLogo)).BeginInit();
        SuspendLayout();

        // picLogo
        this.picLogo.Anchor = AnchorStyles.None;
        this.picLogo.Image = ImageResources.GetLogo();
        this.picLogo.Location = new Point(100, 100);
        this.picLogo.Margin = new Padding(0);
        this.picLogo.Name = ResourceStrings2.GetString(1517527223);
        this.picLogo.Size = new Size(200, 200);
        this.picLogo.TabIndex = 0;
        this.picLogo.TabStop = false;

        // lblProduct
        this.lblProduct.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.lblProduct.Font = new Font(ResourceStrings2.GetString(1517530332), 23.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
        this.lblProduct.ForeColor = Color.FromArgb(0, 64, 64);
        this.lblProduct.Location = new Point(0, 0);
        this.lblProduct.Margin = new Padding(0);
        this.lblProduct.Name = ResourceStrings2.GetString(1517527207);
        this.lblProduct.Size = new Size(400, 100);
        this.lblProduct.TabIndex = 1;
        this.lblProduct.Text = ResourceStrings2.GetString(1517530292);
        this.lblProduct.TextAlign = ContentAlignment.MiddleCenter;

        // lblSummary
        this.lblSummary.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this.lblSummary.Font = new Font(ResourceStrings2.GetString(1517530332), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
        this.lblSummary.ForeColor = Color.Gray;
        this.lblSummary.Location = new Point(300, 370);
        this.lblSummary.Margin = new Padding(0);
        this.lblSummary.Name = ResourceStrings2.GetString(1517527255);
        this.lblSummary.Size = new Size(90, 20);
        this.lblSummary.TabIndex = 2;
        this.lblSummary.Text = ResourceStrings2.GetString(1517527234);
        this.lblSummary.TextAlign = ContentAlignment.MiddleRight;

        // lblDetail
        this.lblDetail.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.lblDetail.Font = new Font(ResourceStrings2.GetString(1517530332), 9F);
        this.lblDetail.ForeColor = Color.Gray;
        this.lblDetail.ImageAlign = ContentAlignment.MiddleLeft;
        this.lblDetail.Location = new Point(10, 370);
        this.lblDetail.Margin = new Padding(0);
        this.lblDetail.Name = ResourceStrings2.GetString(1517527281);
        this.lblDetail.Size = new Size(280, 20);
        this.lblDetail.TabIndex = 3;
        this.lblDetail.Text = ResourceStrings2.GetString(1517527279);
        this.lblDetail.TextAlign = ContentAlignment.MiddleLeft;

        // SplashForm
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.None;
        this.BackColor = Color.White;
        this.ClientSize = new Size(400, 400);
        this.Controls.Add(this.lblDetail);
        this.Controls.Add(this.lblSummary);
        this.Controls.Add(this.lblProduct);
        this.Controls.Add(this.picLogo);
        this.ForeColor = Color.Black;
        this.FormBorderStyle = FormBorderStyle.None;
        this.Name = ResourceStrings2.GetString(1517527858);
        this.Opacity = 0.5;
        this.SizeGripStyle = SizeGripStyle.Hide;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = ResourceStrings2.GetString(1517527858);
        ((ISupportInitialize)(this.picLogo)).EndInit();
        ResumeLayout(false);
    }

    #region IForm
    void IForm.Show()
    {
        Show();
    }

    DialogResult IForm.ShowDialog(IWin32Window owner)
    {
        return ShowDialog(owner);
    }

    object IForm.Invoke(Delegate send)
    {
        return Invoke(send);
    }
    #endregion
    #endregion
}
