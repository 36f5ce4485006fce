// Stand-in for the operator HMI's plug-in framework (namespaces BelneVel and BelneVel.PlugIn): a plain
// replacement written from the callers in src/ alone, not the HMI itself. It holds the members that
// VarCorr calls and the few host-side calls with which a host (example/, tests/) drives a panel.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;

namespace BelneVel
{
   /// <summary>
   /// The HMI's trace switches.
   /// </summary>
   public static class TraceSwitches
   {
      /// <summary>
      /// The general trace switch of the HMI.
      /// </summary>
      public static readonly TraceSwitch General = new TraceSwitch("General", "General trace output");
   }
}

namespace BelneVel.PlugIn
{
   /// <summary>
   /// Where the host places a plug-in panel.
   /// </summary>
   public enum DispPlacement
   {
      /// <summary>Below the browser.</summary>
      BelowBrowser
   }

   /// <summary>
   /// How the host displays a plug-in panel.
   /// </summary>
   public enum DispMode
   {
      /// <summary>Inline with the other panels.</summary>
      Inline
   }

   /// <summary>
   /// Which command bar the host shows with a plug-in panel.
   /// </summary>
   public enum CmdBarMode
   {
      /// <summary>No command bar or mode 2.</summary>
      NoneOrMode2
   }

   /// <summary>
   /// Tells the host where and how to place a plug-in panel.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   public sealed class PlugInPlacementAttribute : Attribute
   {
      /// <summary>
      /// Creates the attribute. The stand-in host places every panel in one window.
      /// </summary>
      /// <param name="placement">Where the panel goes.</param>
      public PlugInPlacementAttribute(DispPlacement placement)
      {
      }

      /// <summary>
      /// Gets or sets the display mode.
      /// </summary>
      public DispMode DisplayMode { get; set; }

      /// <summary>
      /// Gets or sets the command bar mode.
      /// </summary>
      public CmdBarMode CommandBarMode { get; set; }
   }

   /// <summary>
   /// Represents the method that handles the Increment event of a ParamKeyButton.
   /// </summary>
   public delegate void IncrementEventHandler(object sender, IncrementEventArgs e);

   /// <summary>
   /// Tells which param key was pressed.
   /// </summary>
   public class IncrementEventArgs : EventArgs
   {
      private readonly bool plus;

      internal IncrementEventArgs(bool plus)
      {
         this.plus = plus;
      }

      /// <summary>
      /// Gets true for the + key, false for the - key.
      /// </summary>
      public bool Plus
      {
         get { return this.plus; }
      }
   }

   /// <summary>
   /// A +/- key of the param key bar.
   /// </summary>
   public class ParamKeyButton
   {
      /// <summary>
      /// Raised when the + or - key is pressed.
      /// </summary>
      public event IncrementEventHandler Increment;

      internal void PerformIncrement(bool plus)
      {
         if (this.Increment != null)
            this.Increment(this, new IncrementEventArgs(plus));
      }
   }

   /// <summary>
   /// The host's display of one plug-in panel.
   /// </summary>
   public class PlugInDisplay
   {
      /// <summary>
      /// The slots of the param key bar; a panel puts its keys in them.
      /// </summary>
      public readonly ParamKeyButton[] ParamKeyBar = new ParamKeyButton[5];
   }

   /// <summary>
   /// The base class of a plug-in panel.
   /// </summary>
   public class PlugInBase : UserControl
   {
      /// <summary>
      /// The controller model, null until the host connects the panel.
      /// </summary>
      protected IKRCModel krcModel;

      /// <summary>
      /// The host's display of this panel.
      /// </summary>
      protected readonly PlugInDisplay thisPlugInDisplay = new PlugInDisplay();

      private CommandItem[] commandMap = new CommandItem[0];
      private bool isPlugInVisible;

      /// <summary>
      /// Raised when the panel asks the host to show it.
      /// </summary>
      public event EventHandler ShowRequest;

      /// <summary>
      /// Creates the panel. The stand-in host places every panel in one window.
      /// </summary>
      /// <param name="displayMode">The display mode.</param>
      /// <param name="commandBarMode">The command bar mode.</param>
      public PlugInBase(DispMode displayMode, CmdBarMode commandBarMode)
      {
      }

      /// <summary>
      /// Gets whether the host shows the panel.
      /// </summary>
      public bool IsPlugInVisible
      {
         get { return this.isPlugInVisible; }
      }

      /// <summary>
      /// Sets the commands that the host's softkeys run.
      /// </summary>
      /// <param name="commands">The command map.</param>
      protected void SetCommandMap(CommandItem[] commands)
      {
         this.commandMap = commands;
      }

      /// <summary>
      /// Asks the host to show the panel.
      /// </summary>
      protected void RaiseShowRequest()
      {
         if (this.ShowRequest != null)
            this.ShowRequest(this, EventArgs.Empty);
      }

      /// <summary>Called when the host has connected the panel to a model.</summary>
      protected virtual void OnConnection()
      {
      }

      /// <summary>Called when the host disconnects the panel.</summary>
      protected virtual void OnDisconnection()
      {
      }

      /// <summary>Called when the host shows or hides the panel.</summary>
      protected virtual void OnIsPlugInVisibleChanged()
      {
      }

      /// <summary>Called when the language changes.</summary>
      protected virtual void OnNewLanguage()
      {
      }

      /// <summary>Called when the host cancels the panel.</summary>
      protected virtual void OnCancel()
      {
      }

      /// <summary>Called when the host accepts the panel.</summary>
      protected virtual void OnAccept()
      {
      }

      #region Host side

      /// <summary>
      /// Connects the panel to a controller model.
      /// </summary>
      /// <param name="model">The model.</param>
      public void Connect(IKRCModel model)
      {
         this.krcModel = model;
         OnConnection();
         OnNewLanguage();
      }

      /// <summary>
      /// Disconnects the panel from its model.
      /// </summary>
      public void Disconnect()
      {
         OnDisconnection();
         this.krcModel = null;
      }

      /// <summary>
      /// Shows or hides the panel.
      /// </summary>
      /// <param name="visible">True to show it.</param>
      public void SetPlugInVisible(bool visible)
      {
         this.Visible = visible;
         this.isPlugInVisible = visible;
         OnIsPlugInVisibleChanged();
      }

      /// <summary>
      /// Runs a command of the command map, as its softkey does.
      /// </summary>
      /// <param name="id">The command's number.</param>
      public void RunCommand(short id)
      {
         foreach (CommandItem command in this.commandMap)
         {
            if (command.Id == id)
               command.Handler(new object[0]);
         }
      }

      /// <summary>
      /// Presses the + or - key of a slot of the param key bar.
      /// </summary>
      /// <param name="slot">The slot.</param>
      /// <param name="plus">True for +, false for -.</param>
      public void PressParamKey(int slot, bool plus)
      {
         if (this.thisPlugInDisplay.ParamKeyBar[slot] != null)
            this.thisPlugInDisplay.ParamKeyBar[slot].PerformIncrement(plus);
      }

      /// <summary>
      /// Cancels the panel.
      /// </summary>
      public void Cancel()
      {
         OnCancel();
      }

      #endregion // Host side
   }
}
