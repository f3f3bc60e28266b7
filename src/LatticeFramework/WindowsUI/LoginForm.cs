/*
 * A modal login dialog where the user picks a data source, chooses or types a server and a user,
 * and connects through a provider built for that data source. Data source names come from
 * ConfigManager when the form is built. Picking a data source refills the server combo with
 * ActiveDataObject entries, picking a server refills the user combo with its User entries, and
 * picking a user fills in the password and remember box. The Connect handler copies the controls
 * into an ActiveDataObject, updates its user list, connects and reads the schema. On success it
 * saves the server through ConfigManager, keeps it for the ActiveDataObject property and closes
 * with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LatticeFrameworkStudio;

namespace LatticeFramework.WindowsUI
{
    public class LoginForm : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Panel for background color and logo
        /// </summary>
        private Panel panelBackground;
        /// <summary>
        /// Label as a horizental splitter
        /// </summary>
        private Label lbHorizental;
        /// <summary>
        /// Panel for login option
        /// </summary>
        private Panel pnLoginBottom;
        /// <summary>
        /// Label horizental splitter
        /// </summary>
        private Label label2;
        /// <summary>
        /// Picture for logo
        /// </summary>
        private PictureBox pictureBoxLogo;
        /// <summary>
        /// Label for Title
        /// </summary>
        private Label lbTitle;
        /// <summary>
        /// Button for Login
        /// </summary>
        private Button btnConnect;
        /// <summary>
        /// Button for cancel
        /// </summary>
        private Button btnCancel;
        /// <summary>
        /// Button for help
        /// </summary>
        private Button btnHelp;
        /// <summary>
        /// Container splitting the server and data source sections
        /// </summary>
        private SplitContainer splitContainer;
        /// <summary>
        /// server information section
        /// </summary>
        private GroupBox gpBoxServer;
        /// <summary>
        /// Datasrouce list
        /// </summary>
        private ListBox lbDataSource;
        /// <summary>
        /// Data source section
        /// </summary>
        private GroupBox gpBoxDataSource;
        /// <summary>
        /// label for server
        /// </summary>
        private Label lbServer;
        /// <summary>
        /// label for port number
        /// </summary>
        private Label lbPort;
        /// <summary>
        /// label for user name
        /// </summary>
        private Label lbUserName;
        /// <summary>
        /// label for password
        /// </summary>
        private Label lbPassword;
        /// <summary>
        /// Port number
        /// </summary>
        private TextBox txtPort;
        /// <summary>
        /// check box for auto authenticate user by Windows
        /// </summary>
        private CheckBox chkTrustConnection;
        /// <summary>
        /// Password box
        /// </summary>
        private TextBox txtPassword;
        /// <summary>
        /// check box to ask framework save the password
        /// </summary>
        private CheckBox chkEnableRememberUser;
        /// <summary>
        /// combo box for entering or selectiing a server address
        /// </summary>
        private ComboBox cmServerList;
        /// <summary>
        /// combo box for entering or selecting an existing user
        /// /// </summary>
        private ComboBox cmUserList;
        /// <summary>
        /// Reference to the connected server
        /// </summary>
        private ActiveDataObject server;
        /// <summary>
        /// Constructors
        /// </summary>
        public LoginForm()
        {

            InitializeComponent();
            // Must run before UpdateServerList, which reads lbDataSource.SelectedItem. Setting
            // SelectedIndex to 0 inside it fires lbDataSource_SelectedIndexChanged, so the server
            // list is filled there and then again below; a list that failed to load selects none.
            InitializeDataSouceList();
            if (this.lbDataSource.SelectedItem != null)
                UpdateServerList();
        }
        /// <summary>
        /// Dispose the form's components
        /// </summary>
        /// <param name="disposing">flag for disposing</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Called for design
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this.panelBackground = new System.Windows.Forms.Panel();
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.lbTitle = new System.Windows.Forms.Label();
            this.lbHorizental = new System.Windows.Forms.Label();
            this.pnLoginBottom = new System.Windows.Forms.Panel();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.gpBoxServer = new System.Windows.Forms.GroupBox();
            this.cmUserList = new System.Windows.Forms.ComboBox();
            this.cmServerList = new System.Windows.Forms.ComboBox();
            this.chkEnableRememberUser = new System.Windows.Forms.CheckBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lbPassword = new System.Windows.Forms.Label();
            this.lbUserName = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.chkTrustConnection = new System.Windows.Forms.CheckBox();
            this.lbPort = new System.Windows.Forms.Label();
            this.lbServer = new System.Windows.Forms.Label();
            this.gpBoxDataSource = new System.Windows.Forms.GroupBox();
            this.lbDataSource = new System.Windows.Forms.ListBox();
            this.panelBackground.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.pnLoginBottom.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.gpBoxServer.SuspendLayout();
            this.gpBoxDataSource.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelBackground
            // 
            this.panelBackground.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.panelBackground.Controls.Add(this.pictureBoxLogo);
            this.panelBackground.Controls.Add(this.lbTitle);
            this.panelBackground.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelBackground.Location = new System.Drawing.Point(0, 0);
            this.panelBackground.Name = "panel1";
            this.panelBackground.Size = new System.Drawing.Size(494, 67);
            this.panelBackground.TabIndex = 0;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBoxLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBoxLogo.Location = new System.Drawing.Point(431, 0);
            this.pictureBoxLogo.Name = "pictureBox1";
            this.pictureBoxLogo.Size = new System.Drawing.Size(63, 67);
            this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxLogo.TabIndex = 2;
            this.pictureBoxLogo.TabStop = false;
            // 
            // lbTitle
            // 
            this.lbTitle.AutoSize = true;
            this.lbTitle.Font = new System.Drawing.Font("Verdana", 15.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTitle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lbTitle.Location = new System.Drawing.Point(12, 20);
            this.lbTitle.Name = "label4";
            this.lbTitle.Size = new System.Drawing.Size(375, 25);
            this.lbTitle.TabIndex = 1;
            this.lbTitle.Text = "LatticeFramework Studio 2008";
            // 
            // lbHorizental
            // 
            this.lbHorizental.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbHorizental.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbHorizental.Location = new System.Drawing.Point(0, 67);
            this.lbHorizental.Name = "label1";
            this.lbHorizental.Size = new System.Drawing.Size(494, 3);
            this.lbHorizental.TabIndex = 1;
            this.lbHorizental.Text = "label1";
            // 
            // pnLoginBottom
            // 
            this.pnLoginBottom.Controls.Add(this.btnConnect);
            this.pnLoginBottom.Controls.Add(this.btnCancel);
            this.pnLoginBottom.Controls.Add(this.btnHelp);
            this.pnLoginBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnLoginBottom.Location = new System.Drawing.Point(0, 291);
            this.pnLoginBottom.Name = "panel2";
            this.pnLoginBottom.Size = new System.Drawing.Size(494, 45);
            this.pnLoginBottom.TabIndex = 2;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(243, 10);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(75, 23);
            this.btnConnect.TabIndex = 5;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(324, 10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(405, 10);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(75, 23);
            this.btnHelp.TabIndex = 7;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // label2
            // 
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label2.Location = new System.Drawing.Point(0, 288);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(494, 3);
            this.label2.TabIndex = 101;
            this.label2.Text = "label2";
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 70);
            this.splitContainer.Margin = new System.Windows.Forms.Padding(8);
            this.splitContainer.Name = "splitContainer1";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.gpBoxServer);
            this.splitContainer.Panel1.Margin = new System.Windows.Forms.Padding(8);
            this.splitContainer.Panel1.Padding = new System.Windows.Forms.Padding(8);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.gpBoxDataSource);
            this.splitContainer.Panel2.Padding = new System.Windows.Forms.Padding(8);
            this.splitContainer.Size = new System.Drawing.Size(494, 218);
            this.splitContainer.SplitterDistance = 330;
            this.splitContainer.TabIndex = 4;
            this.splitContainer.TabStop = false;
            // 
            // gpBoxServer
            // 
            this.gpBoxServer.Controls.Add(this.cmUserList);
            this.gpBoxServer.Controls.Add(this.cmServerList);
            this.gpBoxServer.Controls.Add(this.chkEnableRememberUser);
            this.gpBoxServer.Controls.Add(this.txtPassword);
            this.gpBoxServer.Controls.Add(this.lbPassword);
            this.gpBoxServer.Controls.Add(this.lbUserName);
            this.gpBoxServer.Controls.Add(this.txtPort);
            this.gpBoxServer.Controls.Add(this.chkTrustConnection);
            this.gpBoxServer.Controls.Add(this.lbPort);
            this.gpBoxServer.Controls.Add(this.lbServer);
            this.gpBoxServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gpBoxServer.Location = new System.Drawing.Point(8, 8);
            this.gpBoxServer.Name = "groupBox2";
            this.gpBoxServer.Size = new System.Drawing.Size(314, 202);
            this.gpBoxServer.TabIndex = 102;
            this.gpBoxServer.TabStop = false;
            this.gpBoxServer.Text = "Server Authentication";
            // 
            // cmUserList
            // 
            this.cmUserList.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cmUserList.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmUserList.FormattingEnabled = true;
            this.cmUserList.Location = new System.Drawing.Point(97, 94);
            this.cmUserList.Name = "comboBoxUser";
            this.cmUserList.Size = new System.Drawing.Size(210, 21);
            this.cmUserList.TabIndex = 2;
            this.cmUserList.SelectedIndexChanged += new System.EventHandler(this.cmUserList_SelectedIndexChanged);
            // 
            // cmServerList
            // 
            this.cmServerList.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cmServerList.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmServerList.FormattingEnabled = true;
            this.cmServerList.Location = new System.Drawing.Point(97, 30);
            this.cmServerList.Name = "comboBoxServer";
            this.cmServerList.Size = new System.Drawing.Size(210, 21);
            this.cmServerList.TabIndex = 1;
            this.cmServerList.SelectedIndexChanged += new System.EventHandler(this.cmServerList_SelectedIndexChanged);
            // 
            // chkEnableRememberUser
            // 
            this.chkEnableRememberUser.AutoSize = true;
            this.chkEnableRememberUser.Location = new System.Drawing.Point(97, 163);
            this.chkEnableRememberUser.Name = "cbPassword";
            this.chkEnableRememberUser.Size = new System.Drawing.Size(125, 17);
            this.chkEnableRememberUser.TabIndex = 4;
            this.chkEnableRememberUser.Text = "Remember password";
            this.chkEnableRememberUser.UseVisualStyleBackColor = true;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(97, 134);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(210, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new System.Drawing.Point(9, 134);
            this.lbPassword.Name = "label7";
            this.lbPassword.Size = new System.Drawing.Size(56, 13);
            this.lbPassword.TabIndex = 103;
            this.lbPassword.Text = "Password:";
            // 
            // lbUserName
            // 
            this.lbUserName.AutoSize = true;
            this.lbUserName.Location = new System.Drawing.Point(9, 97);
            this.lbUserName.Name = "label6";
            this.lbUserName.Size = new System.Drawing.Size(63, 13);
            this.lbUserName.TabIndex = 5;
            this.lbUserName.Text = "User Name:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(12, 62);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(65, 20);
            this.txtPort.TabIndex = 4;
            this.txtPort.TabStop = false;
            this.txtPort.Visible = false;
            // 
            // chkTrustConnection
            // 
            this.chkTrustConnection.AutoSize = true;
            this.chkTrustConnection.Location = new System.Drawing.Point(97, 64);
            this.chkTrustConnection.Name = "cbAuthentication";
            this.chkTrustConnection.Size = new System.Drawing.Size(141, 17);
            this.chkTrustConnection.TabIndex = 2;
            this.chkTrustConnection.Text = "Windows Authentication";
            this.chkTrustConnection.UseVisualStyleBackColor = true;
            this.chkTrustConnection.CheckedChanged += new System.EventHandler(this.chkTrustConnection_CheckedChanged);
            // 
            // lbPort
            // 
            this.lbPort.AutoSize = true;
            this.lbPort.Location = new System.Drawing.Point(9, 64);
            this.lbPort.Name = "label5";
            this.lbPort.Size = new System.Drawing.Size(39, 13);
            this.lbPort.TabIndex = 1;
            this.lbPort.Text = "Port #:";
            this.lbPort.Visible = false;
            // 
            // lbServer
            // 
            this.lbServer.AutoSize = true;
            this.lbServer.Location = new System.Drawing.Point(9, 33);
            this.lbServer.Name = "label3";
            this.lbServer.Size = new System.Drawing.Size(72, 13);
            this.lbServer.TabIndex = 104;
            this.lbServer.Text = "Server Name:";
            // 
            // gpBoxDataSource
            // 
            this.gpBoxDataSource.Controls.Add(this.lbDataSource);
            this.gpBoxDataSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gpBoxDataSource.Location = new System.Drawing.Point(8, 8);
            this.gpBoxDataSource.Margin = new System.Windows.Forms.Padding(8);
            this.gpBoxDataSource.Name = "groupBox1";
            this.gpBoxDataSource.Padding = new System.Windows.Forms.Padding(8);
            this.gpBoxDataSource.Size = new System.Drawing.Size(144, 202);
            this.gpBoxDataSource.TabIndex = 100;
            this.gpBoxDataSource.TabStop = false;
            this.gpBoxDataSource.Text = "Data Source";
            // 
            // lbDataSource
            // 
            this.lbDataSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbDataSource.FormattingEnabled = true;
            this.lbDataSource.Location = new System.Drawing.Point(8, 21);
            this.lbDataSource.Name = "lbDataSource";
            this.lbDataSource.Size = new System.Drawing.Size(128, 173);
            this.lbDataSource.TabIndex = 0;
            this.lbDataSource.UseTabStops = false;
            this.lbDataSource.SelectedIndexChanged += new System.EventHandler(this.lbDataSource_SelectedIndexChanged);
            // 
            // LoginForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(494, 336);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pnLoginBottom);
            this.Controls.Add(this.lbHorizental);
            this.Controls.Add(this.panelBackground);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to Server";
            this.panelBackground.ResumeLayout(false);
            this.panelBackground.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.pnLoginBottom.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.gpBoxServer.ResumeLayout(false);
            this.gpBoxServer.PerformLayout();
            this.gpBoxDataSource.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Initialize Data Source
        /// </summary>
        private void InitializeDataSouceList()
        {
            // Each data source is listed only by its Name string, and that same string is later
            // passed to ConfigManager and DataSourceFactory, so the listed names are the keys for
            // both.
            IList<DataSource> dataSources = ConfigManager.Instance.GetDataSources();
            if (dataSources != null)
            {
                foreach (DataSource ds in dataSources)
                {
                    lbDataSource.Items.Add(ds.Name);
                }
                // Selecting the first entry fires lbDataSource_SelectedIndexChanged, which sets up
                // the trust box and the server list for that data source.
                this.lbDataSource.SelectedIndex = 0;
            }
            else
            {
                // When no list is loaded, nothing is selected and the server and user combos stay
                // empty.
                MessageBox.Show("Data source list is not loaded!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Update User list
        /// </summary>
        /// <param name="ul">user list</param>
        private void UpdateUserList(IList<User> ul)
        {
            // BeginUpdate and EndUpdate keep the combo from repainting once for each added item.
            cmUserList.BeginUpdate();
            cmUserList.Text = string.Empty;
            cmUserList.Items.Clear();
            // The items stay User objects and only their UserName is shown, so
            // cmUserList_SelectedIndexChanged can cast the selection back to User.
            cmUserList.DisplayMember = "UserName";
            for (int i = 0; i < ul.Count; i++)
            {
                cmUserList.Items.Add(ul[i]);
            }
            cmUserList.EndUpdate();
        }
        /// <summary>
        /// Update Server list
        /// </summary>
        private void UpdateServerList()
        {
            // Needs a selected data source, because its display string is the key for the lookup.
            List<ActiveDataObject> servers = ConfigManager.Instance.GetServersByDataSource(this.lbDataSource.SelectedItem.ToString());
            this.cmServerList.BeginUpdate();
            this.cmServerList.Text = string.Empty;
            this.cmServerList.Items.Clear();
            // The items are the ActiveDataObject instances themselves, shown by their Server
            // property, so picking one hands btnConnect_Click that object and the edits made there
            // land on it.
            this.cmServerList.DisplayMember = "Server";
            for (int i = 0; i < servers.Count; i++)
            {
                this.cmServerList.Items.Add(servers[i]);
            }
            this.cmServerList.EndUpdate();
        }

        /// <summary>
        /// Login in to the current server
        /// </summary>
        /// <param name="sender">button</param>
        /// <param name="e">e</param>
        private void btnConnect_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // A server picked from the list is reused. Typed text that matches no item leaves
            // SelectedItem null, so a new object is built from the selected data source and the
            // typed name.
            ActiveDataObject server = cmServerList.SelectedItem as ActiveDataObject;
            if (server == null)
            {
                server = new ActiveDataObject();
                // Trimmed so the name matches the one passed to DataSourceFactory below.
                server.DataSource = this.lbDataSource.SelectedItem.ToString().Trim();
                server.Server = cmServerList.Text;
            }
            // These four fields are overwritten from the controls whether the object is new or
            // came from the list.
            server.Trust = chkTrustConnection.Checked;
            server.Port = txtPort.Text;
            server.UserName = cmUserList.Text;
            server.Password = txtPassword.Text;
            // Looks for the typed name among the server's users with an exact string comparison.
            // On the first match it stores the password and Saved=true when remember is checked,
            // or clears both otherwise.
            bool userNameInList = false;
            {
                User user;
                for (int i = 0; i < server.Users.Count; i++)
                {
                    user = server.Users[i];
                    if (user.UserName == cmUserList.Text)
                    {
                        userNameInList = true;
                        if (chkEnableRememberUser.Checked)
                        {
                            user.Password = txtPassword.Text;
                            user.Saved = true;
                            break;
                        }
                        else
                        {
                            user.Password = string.Empty;
                            user.Saved = false;
                            break;
                        }
                    }
                }
            }
            // A name not yet in the list is added as a new User, and an empty name adds nothing.
            // The password is kept only when remember is checked, and Saved mirrors the check box.
            if (!userNameInList & (cmUserList.Text.Length > 0))
            {
                User user = new User();
                user.UserName = cmUserList.Text;
                if (this.chkEnableRememberUser.Checked)
                {
                    user.Password = this.txtPassword.Text;
                }
                user.Saved = this.chkEnableRememberUser.Checked;
                server.Users.Add(user);
            }
            IDataProvider dataSource = DataSourceFactory.Instance.Create(this.lbDataSource.SelectedItem.ToString().Trim());
            // The provider is given the values from the controls, not the fields of the server
            // object.
            dataSource.Connect(cmServerList.Text, cmUserList.Text, txtPassword.Text, chkTrustConnection.Checked);
            // A non-null Alias on the returned schema is treated as a failure and shown as the
            // error text. A null Alias counts as a successful connection.
            SchemaNode dataObject = dataSource.GetSchema();
            if (dataObject.Alias != null)
            {
                // The Connect button carries no DialogResult (under Mono a button's DialogResult
                // closes a modal dialog before this handler can clear it), so a failed connection
                // leaves the form open and the success branch sets the form's DialogResult itself.
                this.btnConnect.DialogResult = DialogResult.None;
                MessageBox.Show(dataObject.Alias, "Connect to Server", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.DialogResult = DialogResult.None;
            }
            else
            {
                // On success the schema is tagged with the data source name and attached to the
                // server, which then becomes the value of the ActiveDataObject property.
                dataObject.DataSource = server.DataSource;
                server.DataObject = dataObject;
                this.server = server;
                // The remember flag goes to SaveServer together with the server object, whose user
                // list was updated above.
                ConfigManager.Instance.SaveServer(server, chkEnableRememberUser.Checked);
                // Setting DialogResult to OK closes the form when it is shown modally.
                this.DialogResult = DialogResult.OK;
            }
            // Restored on both branches, after any message box has been dismissed.
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Event fired when current data source is changed
        /// </summary>
        /// <param name="sender">list</param>
        /// <param name="e">e</param>
        private void lbDataSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Windows authentication is offered only for the data source named exactly SQLServer.
            // For any other, the box is unchecked; if it was checked,
            // chkTrustConnection_CheckedChanged then re-enables the user, password and remember
            // controls.
            if (this.lbDataSource.SelectedItem.ToString() == "SQLServer")
            {
                this.chkTrustConnection.Enabled = true;
            }
            else
            {
                this.chkTrustConnection.Enabled = false;
                this.chkTrustConnection.Checked = false;
            }
            // Refreshing the servers and clearing the user and password fields stops a server or
            // credentials from the previous data source being used with the new one.
            UpdateServerList();
            this.cmServerList.Focus();
            this.cmUserList.Items.Clear();
            this.cmUserList.Text = string.Empty;
            this.txtPassword.Text = string.Empty;
        }
        /// <summary>
        /// 
        /// Current Session
        /// </summary>
        public ActiveDataObject ActiveDataObject
        {
            // Null until btnConnect_Click succeeds; a failed attempt leaves it unchanged.
            get { return this.server; }
        }
        /// <summary>
        /// Event fired when the help button is clicked
        /// </summary>
        /// <param name="sender">help button</param>
        /// <param name="e">e</param>
        private void btnHelp_Click(object sender, System.EventArgs e)
        {
            // Starts an external browser process and does not touch the form's state.
            System.Diagnostics.Process.Start("IExplore", " http://www.studio-vendor.example");
        }
        private void chkTrustConnection_CheckedChanged(object sender, EventArgs e)
        {
            // A trusted connection takes no credentials, so the user and password inputs are
            // disabled and emptied and remembering is turned off. Unchecking re-enables them but
            // does not restore the cleared text.
            if (this.chkTrustConnection.Checked)
            {
                this.cmUserList.Enabled = false;
                this.txtPassword.Enabled = false;
                this.cmUserList.Text = string.Empty;
                this.txtPassword.Text = string.Empty;
                this.chkEnableRememberUser.Enabled = false;
                this.chkEnableRememberUser.Checked = false;
            }
            else
            {
                this.cmUserList.Enabled = true;
                this.txtPassword.Enabled = true;
                this.chkEnableRememberUser.Enabled = true;
            }
        }

        private void cmServerList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ActiveDataObject server = this.cmServerList.SelectedItem as ActiveDataObject;
            // Clearing the list for another data source leaves no server selected.
            if (server == null)
                return;
            // Setting Checked here fires chkTrustConnection_CheckedChanged before the user list is
            // refilled, so a trusted server leaves the credential inputs disabled and empty.
            this.chkTrustConnection.Checked = server.Trust;
            this.txtPort.Text = server.Port;
            UpdateUserList(server.Users);
            // The first saved user is preselected only for servers without trust. It is the same
            // object UpdateUserList added, so the selection matches and
            // cmUserList_SelectedIndexChanged fills in its password.
            if (!this.chkTrustConnection.Checked && server.Users.Count > 0)
            {
                this.cmUserList.SelectedItem = server.Users[0];
            }
        }

        private void cmUserList_SelectedIndexChanged(object sender, EventArgs e)
        {
            User user = this.cmUserList.SelectedItem as User;
            // Clearing the list for another server or data source leaves no user selected.
            if (user == null)
                return;
            // Shows whatever Password the User holds; btnConnect_Click sets it to empty when an
            // existing user is connected with remember unchecked.
            this.txtPassword.Text = user.Password;
            this.chkEnableRememberUser.Checked = user.Saved;
        }
    }
}
