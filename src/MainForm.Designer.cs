namespace HOMo
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // Mono's NotifyIcon does not add itself to the container.
                notifyIcon.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = global::HOMo.Properties.Resources.greenIcon;
            this.notifyIcon.Text = "HOMo";
            this.notifyIcon.Visible = true;
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "MainForm";
            this.Text = "HOMo";
            this.ResumeLayout(false);
        }

        internal System.Windows.Forms.NotifyIcon notifyIcon;
    }
}
