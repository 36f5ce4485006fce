// Example host: does the operator HMI's part for the VarCorr panel and no more. It creates the
// stand-in controller of stubs/, the panel and a window with the host's keys, and connects them.
using System;
using System.Drawing;
using System.Windows.Forms;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.PlugIn;

namespace BelneVel.VarCorr.Example
{
   /// <summary>
   /// Starts the example host.
   /// </summary>
   public static class Program
   {
      /// <summary>
      /// Shows the panel in a window until it is closed.
      /// </summary>
      /// <param name="args">Optional: the program selected on the robot interpreter, e.g. /R1/MYPROG.</param>
      [STAThread]
      public static void Main(string[] args)
      {
         ControllerModel model = new ControllerModel();
         VarCorr panel = new VarCorr(DispMode.Inline, CmdBarMode.NoneOrMode2);
         Form window = new Form();
         Label keys = new Label();

         keys.Dock = DockStyle.Bottom;
         keys.Height = 48;
         keys.Text = "F2 Name  F3 New value  F4 Module\nF5 Param -  F6 Param +\nF7 Hide/Show  F8 Cancel";
         window.Controls.Add(panel);
         window.Controls.Add(keys);
         window.ClientSize = new Size(panel.Width, panel.Height + keys.Height);
         // The window sees the host's keys first, so the focus stays in the panel.
         window.KeyPreview = true;
         window.KeyDown += delegate(object sender, KeyEventArgs e)
         {
            switch (e.KeyCode)
            {
               case Keys.F2: panel.RunCommand((short)VarCorr.MP.SelectVarName); break;
               case Keys.F3: panel.RunCommand((short)VarCorr.MP.SelectNewValue); break;
               case Keys.F4: panel.RunCommand((short)VarCorr.MP.SelectDatapath); break;
               case Keys.F5: panel.PressParamKey(4, false); break;
               case Keys.F6: panel.PressParamKey(4, true); break;
               case Keys.F7: panel.SetPlugInVisible(!panel.IsPlugInVisible); break;
               case Keys.F8: panel.Cancel(); break;
               default: return;
            }
            e.Handled = true;
         };
         panel.ShowRequest += delegate { panel.SetPlugInVisible(true); };
         // The window disposes the panel when it closes, which saves the boxes' lists once more.
         window.FormClosing += delegate { panel.Disconnect(); };

         panel.Connect(model);
         window.Text = panel.Text;
         if (args.Length > 0)
            ((IRobot)model.GetService(typeof(IRobot))).Interpreters[1].SelectProgram(args[0]);
         panel.SetPlugInVisible(true);
         Application.Run(window);
      }
   }
}
