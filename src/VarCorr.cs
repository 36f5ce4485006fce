/*
 * A plugin panel that reads and writes robot variables by name. Name and module entries combine
 * into a full variable path, and finishing input there calls ChangeCurrentVariable. That method
 * looks the variable up in robot.KRLVariables, refreshes it, shows its value and can subscribe to
 * its Changed event so the display updates live. Finishing input in the new-value box calls
 * ChangeCurrentValue, which writes the raw value, refreshes it and logs old and new values. Both
 * paths share currentInfo and hasSetInfo, and CleanUp resets both. The robot reference comes from
 * OnConnection, so lookups need the plugin to be connected first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.PlugIn;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot.KRLDataElements;

namespace BelneVel.VarCorr
{
	/// <summary>
	/// Plugin panel shown inline below the browser, holding the variable name, module path, actual
	/// value and new value entries.
	/// </summary>
	[PlugInPlacement(DispPlacement.BelowBrowser, DisplayMode=DispMode.Inline, CommandBarMode=CmdBarMode.NoneOrMode2)]
	public class VarCorr : PlugInBase
	{
		/// <summary>
		/// Command ids that the constructor maps to SelectDatapath, SelectNewValue and
		/// SelectVarName, each of which shows the panel and focuses one box.
		/// </summary>
		public enum MP
		{
			SelectDatapath = 15,
			SelectNewValue = 11,
			SelectVarName = 10,
		}

		/// <summary>
		/// Tells ChangeCurrentVariable whether to subscribe to (Set) or unsubscribe from (Remove)
		/// the variable's Changed event, or leave it as it is.
		/// </summary>
		public enum ModifySetInfo
		{
			NoChange = 0,
			Set = 1,
			Remove = 2,
		};

		public enum ParamKeyText
		{
			VarName = 1,
			NewValue = 2,
			DataPath = 3
		}

		#region Members

		/// <summary>
		/// Obtained from the model's service provider in OnConnection and used for every variable
		/// lookup, write and expression evaluation.
		/// </summary>
		private IRobot robot;

		/// <summary>
		/// The variable being shown. It is kept while the requested name matches its Name, replaced
		/// otherwise, and released by CleanUp.
		/// </summary>
		private VariableInfo currentInfo;
		/// <summary>
		/// True while OnVariableChanged is subscribed to currentInfo.Changed. It guards against
		/// double subscription and selects the icon in pbxSetInfo.
		/// </summary>
		private bool hasSetInfo;

		private Label lblVarName;
		private Label lblActValue;
		private Label lblNewValue;
		private Label lblDataPath;
		private HistoryComboBox cbxVarName;
		private HistoryComboBox cbxNewValue;
		private HistoryComboBox cbxDataPath;
		public PictureBox pbxSetInfo;
		private ImageList imgList;
		private LANDALIATextBox txtActValue;
		private System.ComponentModel.IContainer components;
		#endregion // Members

        /// <summary>
        /// The combo boxes and text box are created before InitializeComponent so that
        /// InitilalizeMyComponents can lay them out. UpdateSetInfoImage needs imgList and
        /// pbxSetInfo from InitializeComponent, so it must run after both.
        /// </summary>
        public VarCorr(DispMode DispMode, CmdBarMode CommandBarMode)
			: base(DispMode, CommandBarMode)
		{
			this.cbxDataPath = new HistoryComboBox();
            this.cbxVarName = new HistoryComboBox();
            this.cbxNewValue = new HistoryComboBox();
            this.txtActValue = new LANDALIATextBox();
			InitializeComponent();
            InitilalizeMyComponents();
            UpdateSetInfoImage();
            SetCommandMap(new CommandItem[] { 
                new CommandItem((short) MP.SelectDatapath, new CommandItem.CommandDelegate(SelectDatapath)),
                new CommandItem((short) MP.SelectNewValue, new CommandItem.CommandDelegate(SelectNewValue)),
                new CommandItem((short) MP.SelectVarName, new CommandItem.CommandDelegate(SelectVarName)),
            });
            // Slot 4 of the parameter key bar gets a button whose Increment event steps through
            // the history items of the focused combo box.
            thisPlugInDisplay.ParamKeyBar[4] = new ParamKeyButton();
            thisPlugInDisplay.ParamKeyBar[4].Increment += new IncrementEventHandler(OnIncParam);
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Combo box histories are saved before the components container is disposed.
            if (disposing)
            {
                SaveHistory();
                CleanUp();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the three history combo boxes and the value box between the labels. The tab order
        /// runs name 1, actual value 2, new value 3, module 4.
        /// </summary>
        private void InitilalizeMyComponents()
        {
            SuspendLayout();

			//########################################################################
			// cbxVarName
			//########################################################################

			cbxVarName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			cbxVarName.DropDownWidth = 208;
			cbxVarName.Location = new Point(16, 48);
			cbxVarName.Name = "cbxVarName";
			cbxVarName.Size = new Size(192, 21);
			cbxVarName.TabStop = true;
			cbxVarName.TabIndex = 1;
			cbxVarName.GotFocus += new EventHandler(OnComboBoxGotFocus);
			cbxVarName.InputDone += new InputDoneEventHandler(OnComboBoxInputDone);

			//########################################################################
			// cbxDataPath
			//########################################################################

			cbxDataPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			cbxDataPath.DropDownWidth = 112;
			cbxDataPath.Location = new Point(16, 266);
			cbxDataPath.Name = "cbxDataPath";
			cbxDataPath.Size = new Size(192, 21);
			cbxDataPath.TabStop = true;
			cbxDataPath.TabIndex = 4;
			cbxDataPath.GotFocus += new EventHandler(OnComboBoxGotFocus);
			cbxDataPath.InputDone += new InputDoneEventHandler(OnComboBoxInputDone);

			//########################################################################
			// cbxNewValue
			//########################################################################

			cbxNewValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			cbxNewValue.DropDownWidth = 208;
			cbxNewValue.Location = new Point(16, 216);
			cbxNewValue.Name = "cbxNewValue";
			cbxNewValue.Size = new Size(192, 21);
			cbxNewValue.TabStop = true;
			cbxNewValue.TabIndex = 3;
			cbxNewValue.GotFocus += new EventHandler(OnComboBoxGotFocus);
			cbxNewValue.InputDone += new InputDoneEventHandler(OnComboBoxInputDone);

			//########################################################################
			// txtActValue
			//########################################################################

			txtActValue.Location = new Point(16, 96);
			txtActValue.Name = "txtActValue";
			txtActValue.Size = new Size(192, 96);
			txtActValue.TabIndex = 2;
			txtActValue.Text = "";
            // The actual value is display only; values are written through the new-value box.
            txtActValue.ReadOnly = true;
            txtActValue.AcceptsTab = false;
			txtActValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtActValue.BackColor = Color.FromArgb(224, 224, 224);


			//########################################################################

		    Controls.AddRange(new Control[] { cbxVarName, txtActValue, cbxNewValue, cbxDataPath});

			Size = new Size(224, 368);
			ResumeLayout(false);
		}

		/// <summary>
		/// Creates the labels, the set-info picture box and an image list loaded from the resource
		/// stream. UpdateSetInfoImage indexes that list with 0 and 1, so it must hold at least two
		/// images.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(VarCorr));
			this.lblDataPath = new Label();
            this.lblActValue = new Label();
            this.lblNewValue = new Label();
			this.lblVarName = new Label();
			this.pbxSetInfo = new System.Windows.Forms.PictureBox();
			this.imgList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			//
			// lblDataPath
			//
			this.lblDataPath.Location = new System.Drawing.Point(16, 250);
			this.lblDataPath.Name = "lblDataPath";
			this.lblDataPath.Size = new System.Drawing.Size(64, 16);
			this.lblDataPath.TabIndex = 0;
			this.lblDataPath.Text = "Module:";
			//
			// lblActValue
			//
			this.lblActValue.Location = new System.Drawing.Point(32, 80);
			this.lblActValue.Name = "lblActValue";
			this.lblActValue.Size = new System.Drawing.Size(174, 16);
			this.lblActValue.TabIndex = 0;
			this.lblActValue.Text = "Actual Value:";
			//
			// lblNewValue
			//
			this.lblNewValue.Location = new System.Drawing.Point(16, 200);
			this.lblNewValue.Name = "lblNewValue";
			this.lblNewValue.Size = new System.Drawing.Size(184, 16);
			this.lblNewValue.TabIndex = 0;
			this.lblNewValue.Text = "NewValue:";
			//
			// lblVarName
			//
			this.lblVarName.Location = new System.Drawing.Point(16, 32);
			this.lblVarName.Name = "lblVarName";
			this.lblVarName.Size = new System.Drawing.Size(184, 16);
			this.lblVarName.TabIndex = 0;
			this.lblVarName.Text = "Name:";
			//
			// pbxSetInfo
			//
			this.pbxSetInfo.Location = new System.Drawing.Point(16, 80);
			this.pbxSetInfo.Name = "pbxSetInfo";
			this.pbxSetInfo.Size = new System.Drawing.Size(16, 16);
			this.pbxSetInfo.TabIndex = 0;
			this.pbxSetInfo.TabStop = false;
			//
			// imgList
			//
			this.imgList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imgList.ImageSize = new System.Drawing.Size(16, 16);
			this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
			this.imgList.TransparentColor = System.Drawing.Color.Transparent;
			//
			// VarCorr
			//
			this.BackColor = Color.LightGray;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblActValue,
																		  this.lblDataPath,
																		  this.lblVarName,
																		  this.lblNewValue,
																		  this.pbxSetInfo});
			this.Name = "VarCorr";
			this.Size = new System.Drawing.Size(224, 368);
			this.ResumeLayout(false);

		}

        /// <summary>
        /// Subscribes to program pointer changes on interpreter 1 so the module box follows the
        /// running program's current module.
        /// </summary>
        protected override void OnConnection()
        {
            base.OnConnection();

            MessageHelper.krcModel = krcModel;
            robot = (IRobot)((IServiceProvider)krcModel).GetService(typeof(IRobot));

            robot.Interpreters[1].ProIPChanged += new BelneVel.KRCModel.Robot.Interpreter.ProIPChangedEventHandler(this.OnProIPChanged);
        }
        protected override void OnDisconnection()
        {
            // Removes the handler from the same interpreter it was added to in OnConnection. The
            // new delegate matches by target and method.
            robot.Interpreters[1].ProIPChanged -= new BelneVel.KRCModel.Robot.Interpreter.ProIPChangedEventHandler(this.OnProIPChanged);
            SaveHistory();

            base.OnDisconnection();
        }

        private string VarName
        {
            get { return cbxVarName.Text; }
        }

        private string NewValue
        {
            set { cbxNewValue.Text = value; }
        }

        /// <summary>
        /// Builds the path used for lookups and writes from the module box and the name box
        /// together.
        /// </summary>
        private string CurrentFullName
        {
            get { return KRCVariableName.CombineKRCPath(cbxDataPath.Text, cbxVarName.Text); }
        }

		internal ParamKeyText CurrentParamKeyText
		{
			set
			{
				switch (value)
				{
					case ParamKeyText.VarName:
						break;
					case ParamKeyText.NewValue:
						break;
					case ParamKeyText.DataPath:
						break;
				}
			}
		}

        /// <summary>
        /// Builds keys like "M_42" for message number 42 and looks them up in the "CrossMeld"
        /// section. Without a model, the raw key is returned.
        /// </summary>
        internal string GetMessageText(int nMsgNo) 
		{
            string strKey = "M_" + nMsgNo.ToString();
		    if (krcModel == null)
		        return strKey;
		    else 
                return krcModel.Language.GetLanguageString("CrossMeld", strKey);
        }

        /// <summary>
        /// Empties the history lists of all three boxes plus the actual value and name text. The
        /// new-value and module text stay as they are.
        /// </summary>
        internal void ClearAllBoxes()
        {
            cbxVarName.Items.Clear();
            cbxNewValue.Items.Clear();
            cbxDataPath.Items.Clear();
            txtActValue.Text = "";
            cbxVarName.Text = "";
        }

        private void SaveHistory()
        {            
            cbxDataPath.SaveHistory();
            cbxNewValue.SaveHistory();
            cbxVarName.SaveHistory();
        }        

        #region Commands

        /// <summary>
        /// Shows the panel first if it is hidden, so focusing the box has a visible target.
        /// </summary>
        private void SelectDatapath(object[] args)
        {
            if (!Visible) RaiseShowRequest();
            cbxDataPath.Select();
        }

        private void SelectNewValue(object[] args)
        {
            if (!Visible) RaiseShowRequest();
            cbxNewValue.Select();
        }

        private void SelectVarName(object[] args)
        {
            if (!Visible) RaiseShowRequest();
            cbxVarName.Select();
        }

        #endregion // Commands

        #region Event handling

        protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);
            txtActValue.BackColor = this.BackColor;
		}

		/// <summary>
		/// On becoming visible, the typed name is looked up again without changing subscriptions.
		/// Expression input starting with "=" and hiding both drop the current variable and any
		/// subscription.
		/// </summary>
		protected override void OnIsPlugInVisibleChanged()
		{
			base.OnIsPlugInVisibleChanged ();
			if (this.IsPlugInVisible)
			{
				string varName = this.CurrentFullName.Trim();
				if (!varName.StartsWith("="))
					ChangeCurrentVariable(varName, ModifySetInfo.NoChange);
				else
					CleanUp();
			}
			else
				CleanUp();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			cbxVarName.Select();
		}

		/// <summary>
		/// The Plus step moves to the next history item and the other step to the previous one,
		/// clamped to the list. With 3 items at index 2, Plus changes nothing; at index -1, Plus
		/// selects 0. Any exception from the selection change is swallowed.
		/// </summary>
		private void OnIncParam(object sender, IncrementEventArgs e)
		{
			if (!Visible) return;

			HistoryComboBox hcb;
            hcb = ActiveControl as HistoryComboBox;
            if (hcb != null)
			{
				try
				{
                    if (e.Plus)
                    {
                        if (hcb.SelectedIndex < hcb.Items.Count - 1)
                            hcb.SelectedIndex += 1;
                    }
                    else if (hcb.SelectedIndex > 0)
                        hcb.SelectedIndex -= 1;
				}
				catch 
				{ 
				}
			}
		}

		protected override void OnNewLanguage()
		{
			base.OnNewLanguage();
			this.Text = GetLanguageString("VarkorTitle");
			lblDataPath.Text = GetLanguageString("Modul");
			lblVarName.Text = GetLanguageString("Name");
			lblNewValue.Text = GetLanguageString("NewValue");
			lblActValue.Text = GetLanguageString("Value");
		}

		/// <summary>
		/// A null new pointer clears the module box. The case-insensitive compare leaves the text
		/// alone when it differs only in letter case.
		/// </summary>
		private void OnProIPChanged(object sender, BelneVel.KRCModel.Robot.Interpreter.ProIPChangedEventArgs ea)
		{
			if (ea.NewIP != null)
			{
				if (String.Compare(cbxDataPath.Text, ea.NewIP.LinePragma.FullName, true) != 0)
					cbxDataPath.Text = ea.NewIP.LinePragma.FullName;
			}
			else
				cbxDataPath.Text = String.Empty;
		}

		/// <summary>
		/// Serves both as the Changed handler and as a direct refresh. It shows the value's string
		/// form, or clears the box when there is no variable or value.
		/// </summary>
		private void OnVariableChanged(object sender, EventArgs ea)
		{
			if (currentInfo != null && currentInfo.ADSValue != null)
				txtActValue.Text = currentInfo.ADSValue.ToString();
			else
				txtActValue.Clear();
		}

		private void OnComboBoxGotFocus(object sender, EventArgs ea)
		{
			if (sender == cbxNewValue)
				CurrentParamKeyText = ParamKeyText.NewValue;
			else
			if (sender == cbxVarName)
				CurrentParamKeyText = ParamKeyText.VarName;
			else
				if (sender == cbxDataPath)
				CurrentParamKeyText = ParamKeyText.DataPath;
		}

		private void OnComboBoxInputDone(object sender, InputDoneEventArgs ea)
		{
			// Tab only moves focus; it neither looks up nor writes anything.
			if (ea.Reason == InputDoneEventArgs.ReasonType.TabKey) return;

			if (sender == cbxNewValue)
			{
				ChangeCurrentValue(CurrentFullName, cbxNewValue.Text);
			}
			else if (sender == cbxVarName || sender == cbxDataPath)
			{
				ModifySetInfo m = ModifySetInfo.NoChange;
                // Shift+Return subscribes for live updates and plain Return unsubscribes. Other
                // completion reasons leave the subscription unchanged.
                if (ea.Reason == InputDoneEventArgs.ReasonType.ReturnKey)
                    m = ((ModifierKeys & Keys.Shift) == Keys.Shift) ? ModifySetInfo.Set : ModifySetInfo.Remove;

				ChangeCurrentVariable(CurrentFullName, m);
			}
		}

		#endregion // Event handling

		#region VarCorr "business logic"

		/// <summary>
		/// Name.Equals is case sensitive, so a name that differs only in case triggers CleanUp and
		/// a new lookup. An invalid name only clears the panel.
		/// </summary>
		public void ChangeCurrentValue(string varName, string newValue)
		{
			if (KRCVariableName.IsValidName(varName))
			{
				try
				{
					if (currentInfo == null || !currentInfo.Name.Equals(varName))
					{
						CleanUp();
						currentInfo = robot.KRLVariables[varName];
					}
					// An unknown variable gives no entry, and nothing is written.
					if (currentInfo == null)
						return;
					// The old value is captured before writing so the log entry records both
					// values.
					string oldValue = String.Empty;
					if (currentInfo.ADSValue != null)
						oldValue = currentInfo.ADSValue.ToString();
					currentInfo.RawValue = newValue;
					currentInfo.Refresh();
					MessageHelper.WriteLog(LogMessages.logSetVar, varName, oldValue, newValue);
					OnVariableChanged(currentInfo, System.EventArgs.Empty);
				}
				catch (KRCException e)
				{
					// After a model error, the variable is dropped so no stale value stays on
					// screen.
					CleanUp();
					MessageHelper.SendError(e);
				}
			}
			else
				CleanUp();
		}

		public void ChangeCurrentVariable(string varName, ModifySetInfo m)
		{
			// An empty name means "nothing selected": the current variable is released and nothing
			// is looked up.
			if (varName == null || varName == String.Empty)
			{
				CleanUp();
				return;
			}

			if (KRCVariableName.IsValidName(varName))
			{
				try
				{
					if (currentInfo == null || !currentInfo.Name.Equals(varName))
					{
						CleanUp();
						currentInfo = robot.KRLVariables[varName];
					}
					if (currentInfo != null)
					{
						currentInfo.Refresh();

						// The hasSetInfo checks make repeated Set or Remove requests harmless: the
						// handler is attached at most once and removed only when attached.
						switch (m)
						{
							case ModifySetInfo.Set:
								if (!hasSetInfo)
								{
									currentInfo.Changed += new EventHandler(this.OnVariableChanged);
									hasSetInfo = true;
									UpdateSetInfoImage();
								}
								break;

							case ModifySetInfo.Remove:
								if (hasSetInfo)
								{
									currentInfo.Changed -= new EventHandler(this.OnVariableChanged);
									hasSetInfo = false;
									UpdateSetInfoImage();
								}
								break;

							case ModifySetInfo.NoChange:
							    break;
						}

						// we need this for expression evaluations 
						OnVariableChanged(currentInfo, EventArgs.Empty);
					}
				}
				catch (KRCException e)
				{
					CleanUp();
					MessageHelper.SendError(e);
				}
				catch (Exception e)
				{
					// Other exceptions are only traced, and the current variable and subscription
					// are kept.
					if (TraceSwitches.General.TraceError)
						Trace.Fail("VarCorr ChangeCurrentVariable " + varName, e.Message);
				}
			}
			else
				ParseSpecialNames(varName);
		}

		/// <summary>
		/// Handle user input for
		/// &MessageNumber
		/// =Expression
		/// &CLEAR
		/// </summary>
		/// <param name="varName"></param>
		private void ParseSpecialNames(string varName)
		{
			// Any current variable is released first, so special input never leaves a subscribed
			// variable on screen.
			CleanUp();

            switch (varName.ToUpper())
            {
                case "&CLEAR":
					ClearAllBoxes();
					return;
			}

			// Indexing the first character relies on ChangeCurrentVariable having rejected empty
			// names. First characters other than '&' and '=' produce no output.
			switch (varName[0])
			{
				case '&':
					try
					{
						// TrimStart strips every leading '&', so "&&12" parses as 12. Text that is
						// not an integer ends up in the MessageNumberUnknown info message.
						int msgNo = int.Parse(varName.TrimStart(new char[] { '&' }));
						this.txtActValue.Text = GetMessageText(msgNo);
					}
					catch
					{
						MessageHelper.SendInfo(Messages.MessageNumberUnknown, varName);
					}
					break;

				case '=':
					try
					{
						this.txtActValue.Text = robot.KRLVariables.ShowExpression(varName);
					}
					catch (KRCException e)
					{
						MessageHelper.SendError(e);
					}
					break;
			}
		}

		/// <summary>
		/// Panel texts come from the "Varkor" section. Without a model, the key itself is shown.
		/// </summary>
		private string GetLanguageString(string strDBKey)
		{
			if (krcModel == null) return strDBKey;
			else return krcModel.Language.GetLanguageString("Varkor", strDBKey);
		}

		private string GetLanguageString(string strDBKey, params string[] DBParams)
		{
			if (krcModel == null) return strDBKey;
			else return krcModel.Language.GetLanguageString("Varkor", strDBKey, DBParams);
		}

		private void UpdateSetInfoImage()
		{
			// Image 1 marks a subscribed variable, image 0 an unsubscribed one.
			pbxSetInfo.Image = imgList.Images[(hasSetInfo ? 1 : 0)];
		}

		/// <summary>
		/// Cancelling keeps the histories and drops the shown variable and its subscription.
		/// </summary>
		protected override void OnCancel()
		{
			SaveHistory();
			CleanUp();
			base.OnCancel();
		}

		protected override void OnAccept()
		{
		}

		/// <summary>
		/// The handler is removed before Dispose so the disposed info no longer holds a reference
		/// to this panel. The flag and icon are reset even when no variable was held.
		/// </summary>
		private void CleanUp()
		{
			if (currentInfo != null)
			{
				currentInfo.Changed -= new EventHandler(this.OnVariableChanged);
				currentInfo.Dispose();
				currentInfo = null;
			}
			hasSetInfo = false;
			UpdateSetInfoImage();
			txtActValue.Clear();            
		}
		#endregion // VarCorr "business logic"
	}

	/// <summary>
	/// logSetVar is the log id used when ChangeCurrentValue records a write.
	/// </summary>
	public enum LogMessages
	{
		Unknown = 1,
		logSetVar = 2
	}

	/// <summary>
	/// MessageNumberUnknown is reported when "&amp;" input does not parse as a number.
	/// </summary>
	public enum Messages
	{
		MessageNumberUnknown = 1,
	}
}
