using System;
using System.ComponentModel;
using System.Text; // for encoding
using System.Text.RegularExpressions;
using BelneVel;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.LogBook;

namespace BelneVel.VarCorr
{
   /// <summary>
   /// Utilities for handling full qualified KRC variable names.
   /// </summary>
   /// <remarks>
   /// <b>KRL variable naming conventions</b>
   /// <para>KRL variable names are case insensitive but are case preserving</para>
   /// <para><b>Formation rules for variable names</b>
   /// <para>A variable names consists of 1 to 24 alphanumeric characters but the first character must be a letter.</para>
   /// <para>Underscores are also allowed.</para>
   /// <para>It must not contain any spaces.</para>
   /// </para>
   /// <para><b>Full qualified variable names</b>
   /// <para>A full qualified name starts with an optional path component followed by the variable name.</para>
   /// <para>A public nonlocal variable is defined by a full qualified variable name.</para>
   /// <para>The path component is either a KRC path or a Windows path.</para>
   /// <para>If the path component is missing then it's in the context of the current module and may also be a local variable.</para>
   /// <para>A KRC path is the name of the module preceeded by a / (slash). The /R1 is allowed but can also be omitted.</para>
   /// <para>A Windows path is the name of the module preceeded by krc:\</para>
   /// </remarks>
   public class KRCVariableName
   {
      /// <summary>
      /// Describes the kind of path name.
      /// </summary>
      public enum PathType
      {
         /// <summary>
         /// The variable name has no path name component.
         /// </summary>
         None,

         /// <summary>
         /// The variable name has a KRC path name component.
         /// </summary>
         Krc,

         /// <summary>
         /// The variable name has a Windows path name component.
         /// </summary>
         Win
      } //enum PathType

      #region Private fields    

      #region Regular Expression of the KRL variable name syntax 
      /// <summary>
      /// Matches an optional path followed by the variable name. A KRC path is "/", an optional
      /// "r1/", the module (up to 24 characters, optionally .src, .sub or .dat) and a closing "/".
      /// A Windows path is "krc:\", any number of folders, then the module and a closing "\". The
      /// name is one or more segments joined by "." where each dot must be followed by a letter,
      /// "_" or "$", and each segment may carry an index in brackets. IgnoreCase lets [A-Z] also
      /// match lower case, and ExplicitCapture keeps only the named groups. Example:
      /// "/R1/MYMOD/COUNTER" gives KrcPath "/R1/MYMOD/" and VarName "COUNTER". The path group
      /// includes its trailing separator.
      /// </summary>
      static Regex krlVarNameRegex = new Regex(
         @"
				^
				 (
				 (?<KrcPath>
				    /(?:r1/)? (?<Module> [A-Z0-9_$]{1,24} (?:\.(?:src|sub|dat))? ) / 
				 ) 
				   |
				 (?<WinPath>
				    krc:\\ (?: [A-Z0-9_$]+ \\)* 
				              (?<Module> [A-Z0-9_$]{1,24} (?:\.(?:src|sub|dat))? ) \\ 
				 )
				 )?
				 
				 (?<VarName>
               (?:
               (?<SubName> 
                  [_$A-Z][_$0-9A-Z]{0,23} 
                           (?: \[ \s* (?: .*) (?: \s* ,\s* (?: .*?) ){0,2} \s* \] )?) 
                  (\.(?= [_$A-Z]) | $)
               )+
            )
				$",
         RegexOptions.IgnoreCase //var names are case insensitive 
         | RegexOptions.ExplicitCapture
         | RegexOptions.Singleline
         | RegexOptions.IgnorePatternWhitespace
         );
      #endregion

      #endregion Private fields

      /// <summary>
      /// Returns the path component of a full qualified variable name.
      /// </summary>
      /// <remarks>
      /// <para>
      /// Returns an empty string if there's no path name component.
      /// </para>
      /// <para> 
      /// Returns an empty string if fullName contains a illformed var name.
      /// </para>
      /// <para>
      /// Illformed variable names include all index expressions because of ambigiousness ( '[]', '[,]')
      /// (The empty index is used for a structure declaration)
      /// </para>
      /// <note type="caution">
      /// The view number of a Windows path e.g. krc:\R1 is ignored.
      /// </note>
      /// </remarks>
      /// <param name="fullName">The full qualified variable name.</param>
      /// <returns>The path part of the name.</returns>
      /// <seealso cref="BelneVel.VarCorr.KRCVariableName.GetPathType"/>
      public static string GetPath(string fullName)
      {
         string path;
         // The out parameter is always assigned, to String.Empty when there is no path or the name
         // is ill-formed.
         KRCVariableName.GetPathType(fullName, out path);
         return path;
      }

      /// <summary>
      /// Returns the the variable name.
      /// </summary>
      /// <remarks>
      /// <note type="caution">
      /// If illformed then the result is not the tail of the variable name.
      /// </note>
      /// </remarks>
      /// <param name="fullName">The full qualified variable name.</param>
      /// <returns>The name part of the name.</returns>
      public static string GetName(string fullName)
      {
         return KRCVariableName.GetNameInternal(KRCVariableName.krlVarNameRegex.Match(fullName));
      }

      /// <summary>
      /// Returns if the variable name is well formed. 
      /// </summary>
      /// <param name="fullName">The full qualified variable name.</param>
      /// <returns></returns>
      public static bool IsValidName(string fullName)
      {
         return IsValidNameInternal(KRCVariableName.krlVarNameRegex.Match(fullName));
      }

      /// <summary>
      /// Returns if the variable has a path name component.
      /// </summary>
      /// <param name="fullName">The full qualified variable name.</param>
      /// <returns>
      /// <para>
      /// <see langword="true"/> if the variable name has a path name component.
      /// </para>
      /// <para>
      /// <see langword="false"/> if there's no path name component or the full qualified variable name is not well formed.
      /// </para>
      /// </returns>
      public static bool HasPath(string fullName)
      {
         string path;
         return (KRCVariableName.GetPathType(fullName, out path) != KRCVariableName.PathType.None);
      }

      /// <summary>
      /// Returns the path component of a full qualified variable name.
      /// </summary>
      /// <remarks>
      /// <para>
      /// Returns <see cref="BelneVel.VarCorr.KRCVariableName.PathType.None">NONE</see> if there's no path name component.
      /// </para>
      /// <para> 
      /// Returns <see cref="BelneVel.VarCorr.KRCVariableName.PathType.None">NONE</see> if fullName contains a illformed var name.
      /// </para>
      /// <para>
      /// Illformed variable names include all index expressions because of ambigiousness ( '[]', '[,]')
      /// (The empty index is used for a structure declaration)
      /// </para>
      /// <note type="caution">
      /// The view number of a Windows path e.g. krc:\R1 is ignored.
      /// </note>
      /// </remarks> 
      /// <param name="fullName">The full qualified variable name.</param>
      /// <param name="path">The path
      /// <para>If the return value is <c>NONE</c> the <paramref name="path"/> parameter is empty.</para>
      /// <para>If the return value is <c>KRC</c>, the <paramref name="path"/> parameter contains the path in KRC file system notation e.g /R1/MOD</para>
      /// <para>If the return value is <c>WIN</c>, the <paramref name="path"/> parameter contains the path in Windows file system notation e.g krc:\R1\MOD</para>
      /// </param>
      /// <returns>The path kind</returns>
      public static KRCVariableName.PathType GetPathType(string fullName, out string path)
      {
         System.Text.RegularExpressions.Match m = KRCVariableName.krlVarNameRegex.Match(fullName);
         return GetPathTypeInternal(m, out path);
      }

      /// <summary>
      /// Returns the concatination of the paths where the last path is well formed KRL variable name.
      /// </summary>
      /// <param name="path1">Path</param>
      /// <param name="path2">KRL fullqualified variable name</param>
      /// <returns></returns>
      /// <exception cref="ArgumentNullException">Path1 is a null reference</exception>
      /// <exception cref="ArgumentNullException">Path2 is a null reference</exception>
      public static string CombineKRCPath(string path1, string path2)
      {
         if (path1 == null || path2 == null)
            throw new ArgumentNullException(path1 == null ? "path1" : "path2");

         // An empty path1 returns path2 without checking it against the name syntax.
         if (path1.Length == 0)
            return path2;

         Match m2 = KRCVariableName.krlVarNameRegex.Match(path2);
         // An ill-formed path2 is returned unchanged rather than throwing.
         if (!KRCVariableName.IsValidNameInternal(m2))
            return path2;

         string p;
         PathType t2 =
            KRCVariableName.GetPathTypeInternal(m2, out p);
         // A path2 that already carries its own path wins, and path1 is ignored.
         if (t2 != PathType.None)
            return path2;

         // A path1 that ends in its separator, as GetPath returns it, is the path of path1 + path2.
         if (KRCVariableName.GetPathType(path1 + path2, out p) != PathType.None && p == path1)
            return path1 + path2;

         Match m1 = KRCVariableName.krlVarNameRegex.Match(path1);
         string p1;
         PathType t1 =
            KRCVariableName.GetPathTypeInternal(m1, out p1);

         // A path1 without a separator matches with no path group and falls to the default case,
         // so path2 is returned alone. Example: path1 "/R1/MOD" matches as KrcPath "/R1/" plus
         // VarName "MOD", so the result is "/R1/MOD/VAR" for path2 "VAR".
         switch (t1)
         {
            case PathType.Krc:
               return path1 + '/' + path2;
            case PathType.Win:
               return path1 + '\\' + path2;
            default:
               return path2;
         }

      }

      #region Private and Internal methods

      /// <summary>
      /// Internal helper to get the name of the variable.
      /// </summary>
      /// <param name="m"></param>
      /// <returns></returns>
      private static string GetNameInternal(System.Text.RegularExpressions.Match m)
      {
         if (m.Success && m.Groups["VarName"].Success)
            return m.Groups["VarName"].Value;
         else
            return string.Empty;

      }

      /// <summary>
      /// Internal helper to get the well formed status of the variable.
      /// </summary>
      /// <param name="m"></param>
      /// <returns></returns>
      private static bool IsValidNameInternal(System.Text.RegularExpressions.Match m)
      {
         // VarName is not optional in the pattern, so a successful match always implies this group
         // succeeded.
         return (m.Success && m.Groups["VarName"].Success);
      }

      /// <summary>
      /// Internal helper to determine path kind
      /// </summary>
      /// <param name="m"></param>
      /// <param name="path"></param>
      /// <returns></returns>
      private static PathType GetPathTypeInternal(System.Text.RegularExpressions.Match m, out string path)
      {
         if (m.Success)
         {
            // The two path alternatives exclude each other, so at most one of these groups
            // succeeds.
            if (m.Groups["KrcPath"].Success)
            {
               path = m.Groups["KrcPath"].Value;
               return PathType.Krc;
            }
            if (m.Groups["WinPath"].Success)
            {
               path = m.Groups["WinPath"].Value;
               return PathType.Win;
            }
         }

         path = String.Empty;
         return PathType.None;
      }

      #endregion Private and Internal methods

   } //class KRCVariableName

   /// <summary>
   /// Represents the method that handles the EditDone event
   /// of a HistoryComboBox.
   /// </summary>
   /// <param name="sender">HistoryComboBox</param>
   /// <param name="e">InputDoneEventArgs</param>
   public delegate void InputDoneEventHandler(object sender, InputDoneEventArgs e);

   /// <summary>
   /// Provides information about the EditDone event.
   /// </summary>
   public class InputDoneEventArgs : System.EventArgs
   {
      #region Fields

      private ReasonType reason;

      /// <summary>
      /// Gets a flag indicating how the edit was completed
      /// </summary>
      public ReasonType Reason
      {
         get { return this.reason; }
      }

      /// <summary>
      /// Flags indicating how edit was completed
      /// </summary>
      public enum ReasonType
      {
         /// <summary>
         /// unknown reason
         /// </summary>
         Unknown,
         /// <summary>
         /// ReturnKey was used to complete edit
         /// </summary>
         ReturnKey,
         /// <summary>
         /// TabKey is being used to leave edit
         /// </summary>
         TabKey,
         /// <summary>
         /// user selected something with the mouse
         /// </summary>
         Mouse,
      }

      #endregion Fields

      /// <summary>
      /// Creates a InputDoneEventArgs instance.
      /// </summary>
      /// <param name="r">Reason</param>
      public InputDoneEventArgs(ReasonType r)
      {
         this.reason = r;
      }
   }

   /// <summary>
   /// Summary description for HistoryComboBox.
   /// </summary>
   public class HistoryComboBox : System.Windows.Forms.ComboBox
   {
      #region Fields

      private readonly string regKey;
      private string regName;
      private bool pendingInputDone;
      private InputDoneEventArgs.ReasonType pendingReason;

      /// <summary>
      /// Multicast event EditDone
      /// </summary>
      [Description("Sent when user is done editing")]
      [Category("Action")]
      public event InputDoneEventHandler InputDone;

      #endregion Fields

      #region Eventhelper

      /// <summary>
      /// Sets a pending input done event.
      /// </summary>
      /// <param name="r">Reason</param>
      private void PendingInputDone(InputDoneEventArgs.ReasonType r)
      {
         this.pendingInputDone = true;
         this.pendingReason = r;
      }

      /// <summary>
      /// Send an edit done event.
      /// </summary>
      /// <param name="r">Reason</param>
      private void FireInputDoneEvent(InputDoneEventArgs.ReasonType r)
      {
         // The pending state is cleared before handlers run, so a handler that triggers more text
         // changes cannot fire the same completion twice.
         this.pendingInputDone = false;
         this.pendingReason = InputDoneEventArgs.ReasonType.Unknown;
         if (this.InputDone != null)
            this.InputDone(this, new InputDoneEventArgs(r));
      }

      #endregion

      /// <summary>
      /// Creates a new HistoryComboBox
      /// </summary>
      public HistoryComboBox()
      {
         // The key depends only on application and type, so it can be fixed at construction. Every
         // HistoryComboBox of the same type shares this key and differs only by value name.
         this.regKey = CreateSafeRegistryKey();
      }

      /// <summary>
      /// Retrieve the history the first time our control is added to a form
      /// </summary>
      /// <param name="e"></param>
      protected override void OnParentChanged(System.EventArgs e)
      {
         base.OnParentChanged(e);
         // read the history
         if (regName == null || regName.Equals(string.Empty))
         {
            // The value name depends on the parent chain, so it can only be built once the control
            // has a parent. It is computed once only, and later re-parenting keeps the first name
            // and history.
            regName = CreateSafeRegistryName();
            ReadFromRegistry();
         }
      }

      /// <summary>
      /// Write the history when we are disposed only
      /// </summary>
      /// <param name="disposing"></param>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // History is only written on explicit disposal. A finalizer call passes false and
            // writes nothing.
            WriteToRegistry();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Write the history immediately.
      /// </summary>
      public void SaveHistory()
      {
         WriteToRegistry();
      }

      private string CreateSafeRegistryName()
      {
         StringBuilder nameuri = new StringBuilder();
         System.Windows.Forms.Control c = this;
         while (c != null)
         {
            // Unnamed controls contribute their type name instead, so two unnamed siblings of the
            // same type end up with the same value name and share one history.
            if (!c.Name.Equals(string.Empty))
               nameuri.Insert(0, c.Name);
            else
               nameuri.Insert(0, c.GetType().FullName);

            c = c.Parent;
         }
         // Dots are removed from the joined names. Example: a type name
         // "BelneVel.VarCorr.HistoryComboBox" becomes "BelneVelVarCorrHistoryComboBox".
         return nameuri.ToString().Replace(".", "");
      }

      private string CreateSafeRegistryKey()
      {
         // don't translate keys
         // build a registry path that will be unique to this
         // particular control only (from Application.CompanyName on down)
         StringBuilder keyuri = new StringBuilder(@"SOFTWARE\");
         keyuri.Append(System.Windows.Forms.Application.CompanyName);
         keyuri.Append('\\');
         keyuri.Append(System.Windows.Forms.Application.ProductName);
         keyuri.Append('\\');
         keyuri.Append(AppDomain.CurrentDomain.FriendlyName);
         keyuri.Append('\\');
         keyuri.Append(GetType().FullName);
         keyuri.Append('\\');
         // Dots are removed from the whole key path, including any in the company, product or
         // assembly file name.
         return keyuri.ToString().Replace(".", "");
      }

      private void ReadFromRegistry()
      {
         // Opened read-only. A missing key leaves the current Items untouched, so a first run
         // keeps whatever the designer put there.
         Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey);
         if (key != null)
         {
            // The value is cast to string, so the value stored under regName must be a string
            // value.
            string strValue = (string)key.GetValue(regName, "");
            // tabs are delimiters.  Any leading or
            // trailing delimiters will produce an empty
            // first or last entry, so let's just
            // remove those first
            strValue = strValue.Trim(' ', '\t');
            // now break the string up into its component parts

            string[] items;
            if (strValue.Length > 0)
               items = strValue.Split(new char[] { '\t' }, MaxDropDownItems);
            else
               items = new string[0];

            // A stored history replaces all existing items, including an empty stored value, which
            // clears the list.
            Items.Clear();
            Items.AddRange(items);
            key.Close();
         }
      }

      private void WriteToRegistry()
      {
         // create or reopen the key
         Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regKey);

         // get all the items in the combo box list
         string[] items = new string[Items.Count];
         // Every item must be a string here. A non-string item cannot be stored in the string
         // array and makes the copy throw.
         Items.CopyTo(items, 0);
         // join the items into one string separated by tabs
         string history = String.Join("\t", items);
         // remove leading/trailing delimiters
         history = history.Trim(' ', '\t');
         // write the string
         key.SetValue(regName, history);
         key.Close();
      }

      /// <summary>
      /// Add Return key as an input key so that it doesn't get eaten by the default button.
      /// </summary>
      /// <param name="key">The <see cref="System.Windows.Forms.Keys"/> value of the key to test. </param>
      protected override bool IsInputKey(System.Windows.Forms.Keys key)
      {
         // Returning true routes Return to OnKeyPress instead of letting the form's default button
         // consume it.
         if (key == System.Windows.Forms.Keys.Return)
            return true;
         else
            return base.IsInputKey(key);
      }


      /// <summary>
      /// Override to check for Return key presses.
      /// Raises the <see cref="System.Windows.Forms.Control.KeyPress"/> event.
      /// </summary>
      /// <param name="e"><see cref="System.Windows.Forms.KeyPressEventArgs"/></param>
      protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
      {
         if (!e.Handled)
         {
            // Return key
            if (e.KeyChar == '\r')
            {
               InputDoneEventArgs.ReasonType r = InputDoneEventArgs.ReasonType.ReturnKey;
               // While the list is open, the event is deferred until OnValidated or OnTextChanged,
               // so handlers see the committed selection rather than the half-edited text.
               if (!this.DroppedDown)
                  this.FireInputDoneEvent(r);
               else
                  this.PendingInputDone(r);

               AddToHistory();
            }
         }
         base.OnKeyPress(e);
      }

      /// <summary>
      /// Override to determine if the control is being validated
      /// because the user hit return, tab or by selecting an item
      /// in the dropdown list
      /// </summary>
      /// <param name="e"></param>
      protected override void OnValidated(System.EventArgs e)
      {
         // If validation happens while the list is still open, it is treated as leaving with Tab,
         // and any pending reason is dropped by FireInputDoneEvent.
         if (this.DroppedDown)
         {
            // the user hit the tab key to leave the
            // edit box
            this.FireInputDoneEvent(InputDoneEventArgs.ReasonType.TabKey);
         }
         else if (this.pendingInputDone)
         {
            // The history is only updated here for deferred completions. A Return with the list
            // closed has already been added in OnKeyPress.
            this.FireInputDoneEvent(this.pendingReason);
            AddToHistory();
         }

         base.OnValidated(e);
      }

      /// <summary>
      /// Override to find out if user selected something with the mouse
      /// </summary>
      /// <param name="e"></param>
      protected override void OnSelectionChangeCommitted(System.EventArgs e)
      {
         this.PendingInputDone(InputDoneEventArgs.ReasonType.Mouse);
         base.OnSelectionChangeCommitted(e);
      }

      /// <summary>
      /// Override to check for an exact match while the user is typing.
      /// Hide popup list if no matching entries are found.
      /// Close popup list IFF user is editing and dropdown is visible.
      /// </summary>
      /// <param name="e"></param>
      protected override void OnTextChanged(System.EventArgs e)
      {
         // Closes the list as soon as the typed text is no longer a prefix of any entry.
         if (this.DroppedDown && FindString(this.Text) < 0)
            this.DroppedDown = false;

         // A deferred completion fires on the next text change, which is how a mouse selection
         // gets reported once its text is applied.
         if (this.pendingInputDone)
         {
            this.FireInputDoneEvent(this.pendingReason);
         }
         base.OnTextChanged(e);
      }

      /// <summary>
      /// Adds the item to list and moves the item to index zero.
      /// Does not add if item is an empty string.
      /// If the item already exists in list, list is truncated
      /// at that point (effectively 'moving it up' to index 0).
      /// If item is longer than current maximum then maximum
      /// is adjusted upwards.
      /// </summary>
      private void AddToHistory()
      {
         // if we were passed a null or empty string, leave immediately
         if (this.Text.Equals(string.Empty))
            return;

         // Look up the old position before inserting. After inserting at 0, every index moves up
         // by one, so an entry found at 2 is removed at 3.
         int i = FindStringExact(this.Text);

         // The entry is inserted first and the old copy removed afterwards, so the typed text
         // stays at the top.
         Items.Insert(0, this.Text);
         if (i != -1)
            Items.RemoveAt(i + 1);

         // Selecting index 0 makes the new top entry the text, and the caret is then placed after
         // its last character.
         this.SelectedIndex = 0;
         this.SelectionStart = this.Text.Length;
         // Trims the oldest entries from the end so the list never holds more than
         // MaxDropDownItems, matching the limit used when reading.
         while (Items.Count > this.MaxDropDownItems)
            Items.RemoveAt(Items.Count - 1);
      }

      /// <summary>
      /// Cancel base class's TAB key handling if we are popped up
      /// so that user can tab through the options.
      /// </summary>
      /// <param name="msg"></param>
      /// <returns></returns>
      public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
      {
         if (!DroppedDown)
         {
            // when the dropdown is not open, handle Up, Down and Tab keystrokes
            if (msg.Msg == 0x100)
            {
               switch ((System.Windows.Forms.Keys)msg.WParam.ToInt32())
               {
                  // The right arrow key is passed on unchanged.
                  case System.Windows.Forms.Keys.Right:
                     // right arrow key
                     break;
                  // The down and up keys open the list instead of moving focus, and returning true
                  // marks the key as handled.
                  case System.Windows.Forms.Keys.Down:
                  case System.Windows.Forms.Keys.Up:
                     // down/up arrow keys
                     return SetSelection();


                  // With the list closed, Tab marks a pending completion. The event is then raised
                  // when the text changes or validation runs.
                  case System.Windows.Forms.Keys.Tab:
                     // tab key
                     PendingInputDone(InputDoneEventArgs.ReasonType.TabKey);
                     break;
               }
            }

         }
         return base.PreProcessMessage(ref msg);
      }


      private bool SetSelection()
      {
         if (FindString(this.Text) >= 0)
         {
            // user wants to open the dropdown, so no tab traversing
            // we use the drop down arrows to traverse selection options

            // select the exact word, deselect the rest
            this.SelectionStart = Text.Length;
            // SelectionStart was just set to the text length, so this sets the selection length to
            // zero and only places the caret at the end.
            this.SelectionLength = Text.Length - SelectionStart;
         }

         this.DroppedDown = true;
         return true;
      }
   } //class HistoryComboBox


   /// <summary>
   /// Summary description for LANDALIATextBox.
   /// </summary>
   public class LANDALIATextBox : System.Windows.Forms.RichTextBox
   {
      /// <summary>
      /// Create LANDALIATextBox control.
      /// </summary>
      public LANDALIATextBox()
      {
      }

      /// <summary>
      /// Add Return key as an input key so that it doesn't get eaten by the default button.
      /// </summary>
      /// <param name="key">The <see cref="System.Windows.Forms.Keys"/> value of the key to test. </param>
      protected override bool IsInputKey(System.Windows.Forms.Keys key)
      {
         if (key == System.Windows.Forms.Keys.Return)
            return true;
         else
            return base.IsInputKey(key);
      }

   } //class LANDALIATextBox

   /// <summary>
   /// krcModel must be assigned before any member is called, since every method uses it without a
   /// null check.
   /// </summary>
   internal sealed class MessageHelper
   {
      // Interface to LANDALIA Robot Language
      // -----------------------------------------------------------------
      internal static KRCModel.IKRCModel      krcModel;

      internal static MessageData CreateInfo(Messages id, params string[] parameter)
      {
         // The enum value supplies both the numeric message number and the message key text, so
         // renaming or renumbering a Messages member changes what the controller shows.
         return krcModel.Messages.CreateMessage(MessageData.MessageTypes.Information, "VAR", (int)id, "Varkor", id.ToString(), parameter);
      } //CreateInfo

      internal static MessageData CreateState(Messages id, params string[] parameter)
      {
         return krcModel.Messages.CreateMessage(MessageData.MessageTypes.State, "VAR",(int)id, "Varkor", id.ToString(), parameter);
      } //CreateState


      internal static MessageData CreateQuitt(Messages id, params string[] parameter)
      {
         return krcModel.Messages.CreateMessage(MessageData.MessageTypes.Quiteable, "VAR",(int)id, "Varkor", id.ToString(), parameter);
      } //CreateQuitt

   

      internal static DialogData CreateDialog(Messages id, params string[] answers)
      {
         return krcModel.Messages.CreateDialog("VAR", (int)id, "Varkor", id.ToString(), answers);
      }

      internal static LogData CreateLog(LogMessages id, params string[] parameter)
      {

         // The log number comes from the LogMessages value cast to uint, so negative enum values
         // would wrap.
         return krcModel.LogBook.CreateLog(
            LogData.LogClasses.Info,
            LogData.LogTypes.Field1 | LogData.LogTypes.Status,
            "VAR",
            (uint)id,
            "Varkor",
            id.ToString(),
            parameter);
      }



      internal static DialogData ShowDialog(Messages id, params string[] answers)
      {
         // The result of Add is cast back to DialogData, which relies on Add returning the dialog
         // it was given.
         return (DialogData)krcModel.Messages.Add((MessageData)MessageHelper.CreateDialog(id, answers));
      } // ShowDialog

      internal static void SendInfo(Messages id, params string[] parameter)
      {
         krcModel.Messages.Add(MessageHelper.CreateInfo(id, parameter));
      } // SendInfo

      internal static MessageData SendState(Messages id, params string[] parameter)
      {
         return krcModel.Messages.Add(MessageHelper.CreateState(id, parameter));
      } // SendState

      internal static  void WriteLog(LogMessages id, params string[] parameter)
      {

         krcModel.LogBook.Add(
            MessageHelper.CreateLog(id,parameter)
            );
      } //WriteLog

      internal static void SendError(KRCException ex)
      {
         // The exception's own message data is posted as it stands, without the "VAR" module or
         // the "Varkor" source used above.
         krcModel.Messages.Add(ex.MessageData);
      } // SendError
   } //class MessageHelper


} //namespace
