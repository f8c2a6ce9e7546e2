namespace JalroZo
{
    partial class rbnMain : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public rbnMain()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tab1 = this.Factory.CreateRibbonTab();
            this.manageinvoice = this.Factory.CreateRibbonGroup();
            this.btnNewInv = this.Factory.CreateRibbonButton();
            this.btnSend = this.Factory.CreateRibbonButton();
            this.btnSync = this.Factory.CreateRibbonButton();
            this.btnResend = this.Factory.CreateRibbonButton();
            this.trackinvoice = this.Factory.CreateRibbonGroup();
            this.support = this.Factory.CreateRibbonGroup();
            this.btnHelp = this.Factory.CreateRibbonButton();
            this.register = this.Factory.CreateRibbonGroup();
            this.btnRegister = this.Factory.CreateRibbonButton();
            this.tab1.SuspendLayout();
            this.manageinvoice.SuspendLayout();
            this.support.SuspendLayout();
            this.register.SuspendLayout();
            // 
            // tab1
            // 
            this.tab1.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.tab1.Groups.Add(this.manageinvoice);
            this.tab1.Groups.Add(this.trackinvoice);
            this.tab1.Groups.Add(this.support);
            this.tab1.Groups.Add(this.register);
            this.tab1.Label = "SolroVia Invoicing";
            this.tab1.Name = "tab1";
            // 
            // manageinvoice
            // 
            this.manageinvoice.Items.Add(this.btnNewInv);
            this.manageinvoice.Items.Add(this.btnSend);
            this.manageinvoice.Items.Add(this.btnSync);
            this.manageinvoice.Items.Add(this.btnResend);
            this.manageinvoice.Label = "Invoice Manage";
            this.manageinvoice.Name = "manageinvoice";
            // 
            // btnNewInv
            // 
            this.btnNewInv.Image = global::JalroZo.Properties.Resources.exinv;
            this.btnNewInv.Label = "New Invoice";
            this.btnNewInv.Name = "btnNewInv";
            this.btnNewInv.ShowImage = true;
            this.btnNewInv.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnNewInv_Click);
            // 
            // btnSend
            // 
            this.btnSend.Enabled = false;
            this.btnSend.Image = global::JalroZo.Properties.Resources.address;
            this.btnSend.Label = "Send Invoice";
            this.btnSend.Name = "btnSend";
            this.btnSend.ShowImage = true;
            this.btnSend.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSend_Click);
            // 
            // btnSync
            // 
            this.btnSync.Enabled = false;
            this.btnSync.Image = global::JalroZo.Properties.Resources.sync;
            this.btnSync.Label = "Synchronize";
            this.btnSync.Name = "btnSync";
            this.btnSync.ShowImage = true;
            this.btnSync.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSync_Click);
            // 
            // btnResend
            // 
            this.btnResend.Enabled = false;
            this.btnResend.Image = global::JalroZo.Properties.Resources.resend;
            this.btnResend.Label = "Resend Invoice";
            this.btnResend.Name = "btnResend";
            this.btnResend.ShowImage = true;
            this.btnResend.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnResend_Click);
            // 
            // trackinvoice
            // 
            this.trackinvoice.Label = "Payment and Tracking";            
            this.trackinvoice.Name = "trackinvoice";
            // 
            // support
            // 
            this.support.Items.Add(this.btnHelp);
            this.support.Label = "Support";
            this.support.Name = "support";
            // 
            // btnHelp
            // 
            this.btnHelp.Image = global::JalroZo.Properties.Resources.help;
            this.btnHelp.Label = "ReadMe";
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.ShowImage = true;
            this.btnHelp.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnHelp_Click);
            // 
            // register
            // 
            this.register.Items.Add(this.btnRegister);
            this.register.Label = "SolroVia Account";
            this.register.Name = "register";
            // 
            // btnRegister
            // 
            this.btnRegister.Enabled = false;
            this.btnRegister.Image = global::JalroZo.Properties.Resources.register;
            this.btnRegister.Label = "Register";
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.ShowImage = true;
            this.btnRegister.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRegister_Click);
            // 
            // rbnMain
            // 
            this.Name = "rbnMain";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.tab1);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.rbnMain_Load);
            this.tab1.ResumeLayout(false);
            this.tab1.PerformLayout();
            this.manageinvoice.ResumeLayout(false);
            this.manageinvoice.PerformLayout();
            this.support.ResumeLayout(false);
            this.support.PerformLayout();
            this.register.ResumeLayout(false);
            this.register.PerformLayout();

        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tab1;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup manageinvoice;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnNewInv;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSend;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSync;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnResend;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup trackinvoice;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup support;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnHelp;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup register;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRegister;
    }

    partial class ThisRibbonCollection
    {
        internal rbnMain rbnMain
        {
            get { return this.GetRibbon<rbnMain>(); }
        }
    }
}
