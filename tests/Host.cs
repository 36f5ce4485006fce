using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.PlugIn;
using Microsoft.Win32;
using Xunit;

// The panels are Windows Forms controls and share the user's registry: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneVel.VarCorr.Tests
{
   /// <summary>
   /// The panel joined as the example host joins it: the stand-in controller, the panel in a shown
   /// window, connected and visible. What the controller posts to standard output is caught.
   /// </summary>
   internal sealed class Host : IDisposable
   {
      internal readonly ControllerModel Model = new ControllerModel();
      internal readonly IRobot Robot;
      internal readonly VarCorr Panel;
      private readonly Form window = new Form();
      private readonly StringWriter output = new StringWriter();
      private readonly TextWriter console = Console.Out;

      internal Host(bool keepHistory = false)
      {
         if (!keepHistory)
            ForgetHistory();
         this.Panel = new VarCorr(DispMode.Inline, CmdBarMode.NoneOrMode2);
         Console.SetOut(this.output);
         this.Robot = (IRobot)this.Model.GetService(typeof(IRobot));
         this.Panel.ShowRequest += delegate { this.Panel.SetPlugInVisible(true); };
         this.window.Controls.Add(this.Panel);
         this.window.Show();
         this.Panel.Connect(this.Model);
         this.Panel.SetPlugInVisible(true);
      }

      internal string Output
      {
         get { return this.output.ToString(); }
      }

      internal string Value
      {
         get { return this.Panel.Controls["txtActValue"].Text; }
      }

      internal bool WatchShown
      {
         get { return ((Bitmap)this.Panel.pbxSetInfo.Image).GetPixel(8, 8).GetBrightness() < 0.5f; }
      }

      internal HistoryComboBox Box(string name)
      {
         return (HistoryComboBox)this.Panel.Controls[name];
      }

      internal void Enter(string box, string text)
      {
         Return(Box(box), text);
      }

      internal void Write(string name, string value)
      {
         using (BelneVel.KRCModel.Robot.Variables.VariableInfo info = this.Robot.KRLVariables[name])
            info.RawValue = value;
      }

      internal string Stored(string name)
      {
         using (BelneVel.KRCModel.Robot.Variables.VariableInfo info = this.Robot.KRLVariables[name])
         {
            info.Refresh();
            return info.ADSValue.ToString();
         }
      }

      public void Dispose()
      {
         this.Panel.Disconnect();
         this.window.Dispose();
         Console.SetOut(this.console);
      }

      /// <summary>
      /// Types text into a box and presses Return, through the box's own key handler.
      /// </summary>
      internal static void Return(HistoryComboBox box, string text)
      {
         box.Text = text;
         typeof(HistoryComboBox).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(box, new object[] { new KeyPressEventArgs('\r') });
      }

      /// <summary>
      /// Deletes the lists that HistoryComboBoxes keep in the user's registry.
      /// </summary>
      internal static void ForgetHistory()
      {
         string key = (string)typeof(HistoryComboBox).GetField("regKey", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(new HistoryComboBox());
         Registry.CurrentUser.DeleteSubKeyTree(key, false);
      }
   }
}
