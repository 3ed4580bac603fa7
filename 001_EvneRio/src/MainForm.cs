using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Threading;
using System.Resources;  // Use to add support for translations

namespace EvneRio
{
    /// <summary>
    /// Main menu.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
	{
		private const int SW_MINIMIZE = 6;

		Engine myEngine;
        ResourceManager stringResource;
        DrawingHelpers drawingHelpers;
        Thread thread;

        bool rpmExited;
        bool receivingMessages;
        int index = 0;

        private System.ComponentModel.IContainer components;

		// Menu components
		private MainMenu mainMenu;
		private MenuItem menuItem_MostUsed;
        private MenuItem menuItem_Menu;
		private MenuItem menuItem_Connect;
		private MenuItem menuItem_Disconnect;
		private Label label_State;
		private MenuItem menuItem_Hide;

		// Status text info
		private Label label_Copyright;
		private Label label_Version;

		/// <summary>
		/// Starts true, so until Activated sets the state, the shortcut runs the disconnect path.
		/// </summary>
		bool isConnected = true;
		bool tabFlip = true;
        string status_pc_message = "";
        string currentState = "";

		/// <summary>
		/// Setup main form.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();

			myEngine = new Engine();
			drawingHelpers = new DrawingHelpers(this);

			this.SetupUI();
		}

		#region Visual functions

		/// <summary>
		/// Brought form on top or started the program.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MainForm_Activated(object sender, EventArgs e)
		{
            // Start Comm with Desktop Connect if not already
            if (!receivingMessages)
			{
				receivingMessages = true;
				this.StartMessageReceive();
			}

            // The offline screen is redrawn only when the state is not already offline.
            rpmExited = myEngine.GetRPMState();
            if (rpmExited)
            {
                this.ActivateConnectState();
                if (currentState != "4")
                {
                    this.DrawOfflineState();
                }
            }
            else
            {
                this.ActivateDisconnectState();
            }
        }

		/// <summary>
		/// Stops receiving status messages when focus is lost.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MainForm_LostFocus(object sender, EventArgs e)
		{
			// The worker loop ends after its current pass.
			this.receivingMessages = false;
		}

        /// <summary>
		/// Form refreshed.
		/// Used to repaint cross on offline state.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MainForm_Paint(object sender, PaintEventArgs e)
        {
            // Only the cross is repainted here. Updater redraws the other symbols on each poll.
            if (currentState == "4")
            {
                drawingHelpers.DrawCross();
            }
        }
		#endregion

		#region Menu click events
		/// <summary>
		/// Open the setting dialog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void menuItem_Connect_Click(object sender, System.EventArgs e)
		{
            SettingsForm settingsForm = new SettingsForm(myEngine, stringResource);
            DialogResult dlgResult = settingsForm.ShowDialog();
            // Set false whatever the dialog result. On OK, ActivateDisconnectState sets it true
            // again.
            isConnected = false;

            if (dlgResult == DialogResult.OK)
            {
                if (!receivingMessages)
                {
                    receivingMessages = true;
                    this.StartMessageReceive();
                }
                myEngine.StartRPM();
                // State "4" makes the first poll reporting another state clear the cross.
                currentState = "4";
                this.ActivateDisconnectState();
            }

            settingsForm.Dispose();
            this.menuItem_MostUsed.Enabled = true;
		}

		/// <summary>
		/// If user wants to disable the functions. Verify PIN-code and transmit disconnecting message.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void menuItem_Disconnect_Click(object sender, System.EventArgs e)
		{
            // No PIN is asked if the stored hash is that of "Disabled", or while offline or
            // connecting.
            if (myEngine.VerifyPin("Disabled") || currentState == "4" || currentState == "1")
            {
                this.DisconnectSequence();
            }
            else if (this.QueryAndVerifyPin())
            {
                this.DisconnectSequence();
            }
            else
            {
                MessageBox.Show(stringResource.GetString("String_WrongPIN"),
                    stringResource.GetString(""),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1);
                this.menuItem_MostUsed.Enabled = true;
            }
        }

		/// <summary>
		/// Click menu shortcut. Acts same as connect/disconnect buttons.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void menuItem_MostUsed_Click(object sender, System.EventArgs e)
		{
			// Disabled to block repeated taps. DoEvents lets the menu show it before a dialog
			// opens. Connect, a wrong PIN or ActivateConnectState re-enables it.
			this.menuItem_MostUsed.Enabled = false;
			Application.DoEvents();

			if (!this.isConnected)
			{
				this.menuItem_Connect_Click(sender, e);
			}
			else
			{
				this.menuItem_Disconnect_Click(sender, e);
			}
		}

		/// <summary>
		/// Hide form to taskbar.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void menuItem_Hide_Click(object sender, System.EventArgs e)
		{
			SmartMinimize();
        }
		#endregion

		#region Functions
		/// <summary>
		/// UI initializations.
		/// </summary>
		private void SetupUI()
		{
			// Uppdate language
			stringResource = new ResourceManager("EvneRio.Properties.Resources", this.GetType().Assembly);

			// Update UI elements wit correct language
			this.Text = stringResource.GetString("String_Title");
            this.label_Copyright.Text = stringResource.GetString("String_Copyright");

			// Set version number		
			Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			this.label_Version.Text = "v" + version.Major.ToString() + "." + version.Minor + "." + version.Build;

			// Translate Menu items
			menuItem_Disconnect.Text = stringResource.GetString("String_Disconnect");
			menuItem_Menu.Text = stringResource.GetString("String_Menu");
			menuItem_Connect.Text = stringResource.GetString("String_Connect");
			menuItem_Hide.Text = stringResource.GetString("String_Hide");
		}

		/// <summary>
		/// Change UI element (button states) when connection has been established.
		/// </summary>
		private void ActivateDisconnectState()
		{
            menuItem_MostUsed.Text = stringResource.GetString("String_Disconnect");
			menuItem_Connect.Enabled = false;
			menuItem_Disconnect.Enabled = true;
			isConnected = true;
		}

		/// <summary>
		/// Change UI element (button states) when not connected.
		/// </summary>
		private void ActivateConnectState()
		{
			menuItem_MostUsed.Text = stringResource.GetString("String_Connect");
			this.menuItem_Connect.Enabled = true;
			this.menuItem_MostUsed.Enabled = true;
			this.menuItem_Disconnect.Enabled = false;
			isConnected = false;
		}

		/// <summary>
		/// Draw cross and print offline text
		/// </summary>
		private void DrawOfflineState()
		{
            drawingHelpers.ClearScreen();
            drawingHelpers.DrawCross();
            currentState = "4";
            this.label_State.Text = stringResource.GetString("String_Status_Offline");
            this.label_State.Update();
		}

		/// <summary>
		/// If hidden form then on taskbar, else in its original pos.
		/// </summary>
		void SmartMinimize()
		{
            this.WindowState = FormWindowState.Normal;
			this.ControlBox = true;
			this.MinimizeBox = true;
			this.MaximizeBox = true;
			NativeMethods.ShowWindow(this.Handle, SW_MINIMIZE);
		}

		/// <summary>
		/// Ask PIN-code from user. Show popup and take input.
		/// </summary>
		/// <returns>True if PIN-code was correct.</returns>
		private bool QueryAndVerifyPin()
		{
			string answer = string.Empty;

			InputBox frmInput = new InputBox();
			// On Cancel the answer stays empty and is checked as an empty PIN.
			frmInput.Answer = answer;
			frmInput.Question = stringResource.GetString("String_EnterPin");

			DialogResult dlgResult = frmInput.ShowDialog();
			if (dlgResult == DialogResult.OK)
			{
				answer = frmInput.Answer;
			}

			frmInput.Dispose();
			return myEngine.VerifyPin(answer);
		}

		/// <summary>
		/// Distrupt DTPT, set off and show offline state.
		/// </summary>
		private void DisconnectSequence()
		{
			// Cleared before Kill so the worker stops reading and drawing while the client shuts
			// down.
			this.receivingMessages = false;      // Exit client-worker-thread
			myEngine.SetMessage("Kill");        // Turn off client
		
			Thread.Sleep(500);				    // Wait for the client to go down before doing anything else
            this.ActivateConnectState();
            this.DrawOfflineState();
		}
		#endregion

		/// <summary>
		/// Create and start thread for communication.
		/// </summary>
		private void StartMessageReceive()
		{
			// Replacing the field makes any older worker fail its thread check and exit, so only
			// the newest one polls.
			thread = new Thread(MessageReceived);
			thread.IsBackground = true;
			try
			{
				thread.Start();
			}
			catch
			{
				// Shown when the worker cannot start.
				label_State.Text = "5";
				label_State.Update();
			}

			if (tabFlip)
			{
				Application.DoEvents();
				tabFlip = false;
			}
		}

        /// <summary>
        /// Constantly get state from client and update UI until the user has chosen to disconnect or a newer worker has taken over.
        /// </summary>
        private void MessageReceived()
		{
            while (receivingMessages && thread == Thread.CurrentThread)
            {
                status_pc_message = myEngine.GetMessage();
                // Invoke runs Updater on the UI thread and waits for it. The field is therefore
                // written before Updater reads it, and controls are touched only on their own
                // thread.
                this.label_State.Invoke(new EventHandler(this.Updater));
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// General function for updating UI after new state has been read.
        /// </summary>
        private void Updater(object sender, System.EventArgs e)
		{
            // Check if there is a message
            if (status_pc_message.Length != 0 && receivingMessages)	   
			{
				// The screen is cleared only on a state change. Spinner frames redraw every leaf,
				// so they need no clear.
				if (status_pc_message != currentState) drawingHelpers.ClearScreen();

                switch (status_pc_message)
                {
                    case "2":   // IDLE

                        this.drawingHelpers.DrawCheckmark(false);
                        label_State.Text = stringResource.GetString("String_Status_Online_Idle");

                        currentState = "2";
                        this.ActivateDisconnectState();
                        break;

                    case "3":  // IN USE (circle around check)

                        this.drawingHelpers.DrawCheckmark(true);
                        label_State.Text = stringResource.GetString("String_Status_Online_InUse");

                        currentState = "3";
                        this.ActivateDisconnectState();
                        break;

                    case "1":   // CONNECTING (animation)

                        // 12 steps in animation
                        index++;
                        // Keeps index within 0..11, one value per leaf position in DrawProgress.
                        if (index >= 12) index = 0;

                        this.drawingHelpers.DrawProgress(index);
                        this.label_State.Text = stringResource.GetString("String_Status_Connecting");

                        currentState = "1";
                        this.ActivateDisconnectState();
                        break;

                    case "4":   // OFFLINE

                        currentState = "4";
                        this.label_State.Text = stringResource.GetString("String_Status_Offline");
                        this.DrawOfflineState();
                        this.ActivateConnectState();
                        break;

                    // Unknown messages leave the screen and state unchanged.
                    default:
                        break;
                }

                // Update UI label
                this.label_State.Update();
			}
		}

        /// <summary>
        /// Release resources.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed.</param>
        override protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


        #region Windows Form Designer generated code
        /// <summary>
        /// Designer needed function. Not self modified code.
        /// </summary>
        private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem_MostUsed = new System.Windows.Forms.MenuItem();
			this.menuItem_Menu = new System.Windows.Forms.MenuItem();
			this.menuItem_Connect = new System.Windows.Forms.MenuItem();
			this.menuItem_Disconnect = new System.Windows.Forms.MenuItem();
			this.menuItem_Hide = new System.Windows.Forms.MenuItem();
			this.label_State = new System.Windows.Forms.Label();
			this.label_Copyright = new System.Windows.Forms.Label();
			this.label_Version = new System.Windows.Forms.Label();
			this.SuspendLayout();

			this.mainMenu.MenuItems.Add(this.menuItem_MostUsed);
			this.mainMenu.MenuItems.Add(this.menuItem_Menu);

			this.menuItem_MostUsed.Text = "";
			this.menuItem_MostUsed.Click += new System.EventHandler(this.menuItem_MostUsed_Click);

			this.menuItem_Menu.MenuItems.Add(this.menuItem_Connect);
			this.menuItem_Menu.MenuItems.Add(this.menuItem_Disconnect);
			this.menuItem_Menu.MenuItems.Add(this.menuItem_Hide);

			this.menuItem_Menu.Text = "";

			this.menuItem_Connect.Enabled = false;
			this.menuItem_Connect.Text = "";
			this.menuItem_Connect.Click += new System.EventHandler(this.menuItem_Connect_Click);
			this.menuItem_Disconnect.Enabled = false;
			this.menuItem_Disconnect.Text = "";
			this.menuItem_Disconnect.Click += new System.EventHandler(this.menuItem_Disconnect_Click);
			this.menuItem_Hide.Text = "";
			this.menuItem_Hide.Click += new System.EventHandler(this.menuItem_Hide_Click);

			this.label_State.Dock = System.Windows.Forms.DockStyle.Bottom;

			this.label_State.Bounds = new System.Drawing.Rectangle(0, 248, 240, 20);
			this.label_State.Name = "label_State";
			this.label_State.TextAlign = System.Drawing.ContentAlignment.TopCenter;

			this.label_Copyright.Anchor = System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
			this.label_Copyright.Enabled = false;

			this.label_Copyright.Bounds = new System.Drawing.Rectangle(105, 0, 135, 20);
			this.label_Copyright.Name = "label_Copyright";
			this.label_Copyright.TextAlign = System.Drawing.ContentAlignment.TopRight;

			this.label_Version.Anchor = System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top;
			this.label_Version.Enabled = false;
			this.label_Version.Bounds = new System.Drawing.Rectangle(105, 20, 135, 20);
			this.label_Version.Name = "label_Version";
			this.label_Version.TextAlign = System.Drawing.ContentAlignment.TopRight;

			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);

			this.Controls.Add(this.label_Version);
			this.Controls.Add(this.label_Copyright);
			this.Controls.Add(this.label_State);
			this.Menu = this.mainMenu;

			this.Name = "MainForm";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
			this.LostFocus += new System.EventHandler(this.MainForm_LostFocus);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.ResumeLayout(false);
		}

        #endregion
    }
}
