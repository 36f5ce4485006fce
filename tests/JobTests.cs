/*
 * Drives the variable-correction panel end to end through a Host fixture. Each test writes
 * controller variables, types into or sets the three combo boxes, and runs softkey commands or
 * parameter keys. It then asserts on the shown value, the stored values, the watch state, focus or
 * output text. Every test but the last builds its own Host inside a using block. The persistence
 * test is the exception: it opens a second Host while the first still exists, to read back what
 * the first one saved.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BelneVel.VarCorr.Tests
{
   /// <summary>
   /// One test for each job of the panel, driven as the host and the operator drive it.
   /// </summary>
   public class JobTests
   {
      [Fact]
      public void ReturnShowsTheValueOfTheVariableInTheModule()
      {
         using (Host host = new Host())
         {
            // The variable is stored under its full module path, and the module box is only given
            // text. The read happens on Return in the name box, so the panel must join
            // "/R1/MYPROG" and "COUNTER" into "/R1/MYPROG/COUNTER" to find 5.
            host.Write("/R1/MYPROG/COUNTER", "5");
            host.Box("cbxDataPath").Text = "/R1/MYPROG";
            host.Enter("cbxVarName", "COUNTER");
            Assert.Equal("5", host.Value);

            // The same read with a krc:\ path whose parts are separated by backslashes. The value
            // is changed to 6 so the assertion cannot pass on the earlier read.
            host.Box("cbxDataPath").Text = @"krc:\R1\MYPROG";
            host.Write(@"krc:\R1\MYPROG\COUNTER", "6");
            host.Enter("cbxVarName", "COUNTER");
            Assert.Equal("6", host.Value);
         }
      }

      [Fact]
      public void AWatchFollowsEveryWriterUntilReturnRemovesIt()
      {
         using (Host host = new Host())
         {
            host.Write("COUNTER", "1");
            host.Box("cbxVarName").Text = "COUNTER";
            // Set starts a watch on COUNTER, so a later write from the Host side must reach the
            // shown value without another Return.
            host.Panel.ChangeCurrentVariable("COUNTER", VarCorr.ModifySetInfo.Set);
            Assert.True(host.WatchShown);
            host.Write("COUNTER", "2");
            Assert.Equal("2", host.Value);

            // Return in the name box removes the watch, so the write of 3 is not shown and the
            // display keeps 2.
            host.Enter("cbxVarName", "COUNTER");
            Assert.False(host.WatchShown);
            host.Write("COUNTER", "3");
            Assert.Equal("2", host.Value);
         }
      }

      [Fact]
      public void ANewValueIsWrittenShownAndLogged()
      {
         using (Host host = new Host())
         {
            host.Write("COUNTER", "5");
            host.Enter("cbxVarName", "COUNTER");
            // The log line holds name, old value and new value separated by " | ", here 5 then 7.
            // The new value is checked both on the panel and in the Host's store.
            host.Enter("cbxNewValue", "7");
            Assert.Equal("7", host.Value);
            Assert.Equal("7", host.Stored("COUNTER"));
            Assert.Contains("logSetVar: COUNTER | 5 | 7", host.Output);
         }
      }

      [Fact]
      public void SpecialInputShowsMessageTextsEvaluatesAndClears()
      {
         using (Host host = new Host())
         {
            // A leading & takes the rest as a message number and shows that message's text instead
            // of a variable value.
            host.Enter("cbxVarName", "&1234");
            Assert.Equal("Software limit switch A1", host.Value);

            host.Write("COUNTER", "5");
            // A leading = evaluates an expression over controller variables: COUNTER holds 5, so
            // the result shown is 10.
            host.Enter("cbxVarName", "=COUNTER*2");
            Assert.Equal("10", host.Value);

            // Each list is given an entry first, the module list through Items.Add rather than
            // Return, so that &clear has something to empty in all three histories.
            host.Enter("cbxNewValue", "7");
            host.Box("cbxDataPath").Items.Add("/R1/MYPROG");
            host.Enter("cbxVarName", "&clear");
            Assert.Empty(host.Box("cbxVarName").Items);
            Assert.Empty(host.Box("cbxNewValue").Items);
            Assert.Empty(host.Box("cbxDataPath").Items);
            Assert.Equal("", host.Box("cbxVarName").Text);
            Assert.Equal("", host.Value);
         }
      }

      /// <summary>
      /// Each of the three ways of closing, called by reflection as a public parameterless method,
      /// must save all three histories.
      /// </summary>
      [Theory]
      [InlineData("Cancel")]
      [InlineData("Disconnect")]
      [InlineData("Dispose")]
      public void TheListsAreSavedAndBackOnTheNextStart(string close)
      {
         Host first = new Host();
         first.Enter("cbxVarName", "A");
         first.Enter("cbxVarName", "B");
         // A, B, A gives the history A, B, because the repeated A moves to the front instead of
         // appearing twice.
         first.Enter("cbxVarName", "A");
         first.Enter("cbxNewValue", "1");
         first.Enter("cbxDataPath", "/R1/MYPROG");
         typeof(VarCorr).GetMethod(close, Type.EmptyTypes).Invoke(first.Panel, null);
         // Host(true) stands for the next start. The first Host is disposed only after these
         // checks, so the lists must come from what the close call saved.
         using (Host next = new Host(true))
         {
            Assert.Equal(new object[] { "A", "B" }, next.Box("cbxVarName").Items.Cast<object>());
            Assert.Equal(new object[] { "1" }, next.Box("cbxNewValue").Items.Cast<object>());
            Assert.Equal(new object[] { "/R1/MYPROG" }, next.Box("cbxDataPath").Items.Cast<object>());
         }
         first.Dispose();
      }

      [Fact]
      public void TheParamKeyAndTheArrowsStepThroughTheFocusedList()
      {
         using (Host host = new Host())
         {
            host.Enter("cbxVarName", "A");
            host.Enter("cbxVarName", "B");
            // SelectVarName focuses the name box, so parameter key 4 steps through its history B,
            // A: true moves to A and false back to B.
            host.Panel.RunCommand((short)VarCorr.MP.SelectVarName);
            host.Panel.PressParamKey(4, true);
            Assert.Equal("A", host.Box("cbxVarName").Text);
            host.Panel.PressParamKey(4, false);
            Assert.Equal("B", host.Box("cbxVarName").Text);

            // A key-down message carrying Keys.Down must be consumed by PreProcessMessage and open
            // the drop-down, which is closed again before the Host is disposed.
            Message down = Message.Create(host.Box("cbxVarName").Handle, 0x100, (IntPtr)(int)Keys.Down, IntPtr.Zero);
            Assert.True(host.Box("cbxVarName").PreProcessMessage(ref down));
            Assert.True(host.Box("cbxVarName").DroppedDown);
            host.Box("cbxVarName").DroppedDown = false;
         }
      }

      [Fact]
      public void TheModuleBoxFollowsTheProgramPointer()
      {
         using (Host host = new Host())
         {
            // Selecting a program on interpreter 1 puts its path into the module box; selecting
            // null empties the box.
            host.Robot.Interpreters[1].SelectProgram("/R1/MYPROG");
            Assert.Equal("/R1/MYPROG", host.Box("cbxDataPath").Text);
            host.Robot.Interpreters[1].SelectProgram(null);
            Assert.Equal("", host.Box("cbxDataPath").Text);
         }
      }

      [Fact]
      public void SoftkeysSelectTheBoxesAndShowTheHiddenPanel()
      {
         using (Host host = new Host())
         {
            // The panel is hidden first, so each softkey must both show it and move focus to its
            // box.
            host.Panel.SetPlugInVisible(false);
            host.Panel.RunCommand((short)VarCorr.MP.SelectNewValue);
            Assert.True(host.Panel.IsPlugInVisible);
            Assert.Same(host.Box("cbxNewValue"), host.Panel.ActiveControl);
            host.Panel.RunCommand((short)VarCorr.MP.SelectDatapath);
            Assert.Same(host.Box("cbxDataPath"), host.Panel.ActiveControl);
            host.Panel.RunCommand((short)VarCorr.MP.SelectVarName);
            Assert.Same(host.Box("cbxVarName"), host.Panel.ActiveControl);
         }
      }

      [Fact]
      public void TitleAndLabelsComeFromTheLanguageDatabase()
      {
         using (Host host = new Host())
         {
            Assert.Equal("Variable correction", host.Panel.Text);
            Assert.Equal("Module", host.Panel.Controls["lblDataPath"].Text);
            Assert.Equal("Name", host.Panel.Controls["lblVarName"].Text);
            Assert.Equal("New value", host.Panel.Controls["lblNewValue"].Text);
            Assert.Equal("Actual value", host.Panel.Controls["lblActValue"].Text);
         }
      }

      [Fact]
      public void ShowingReloadsTheVariableAndHidingOrCancellingClears()
      {
         using (Host host = new Host())
         {
            // Hiding clears the value. COUNTER changes to 6 while the panel is hidden, so showing
            // it again must read afresh rather than keep 5. Cancel clears the value as well.
            host.Write("COUNTER", "5");
            host.Enter("cbxVarName", "COUNTER");
            host.Panel.SetPlugInVisible(false);
            Assert.Equal("", host.Value);
            host.Write("COUNTER", "6");
            host.Panel.SetPlugInVisible(true);
            Assert.Equal("6", host.Value);
            host.Panel.Cancel();
            Assert.Equal("", host.Value);

            // After an expression entry, showing the panel is expected to leave the value empty
            // rather than evaluate the expression again.
            host.Enter("cbxVarName", "=COUNTER+1");
            host.Panel.SetPlugInVisible(true);
            Assert.Equal("", host.Value);
         }
      }

      [Fact]
      public void KRCVariableNameSplitsAndCombinesNames()
      {
         // GetPath keeps the trailing slash. CombineKRCPath gives the same full name whether or
         // not the path passed to it ends in one.
         Assert.True(KRCVariableName.IsValidName("/R1/MYPROG/COUNTER"));
         Assert.Equal("COUNTER", KRCVariableName.GetName("/R1/MYPROG/COUNTER"));
         Assert.Equal("/R1/MYPROG/", KRCVariableName.GetPath("/R1/MYPROG/COUNTER"));
         Assert.True(KRCVariableName.HasPath("/R1/MYPROG/COUNTER"));
         string path;
         Assert.Equal(KRCVariableName.PathType.Krc, KRCVariableName.GetPathType("/R1/MYPROG/COUNTER", out path));
         Assert.Equal("/R1/MYPROG/COUNTER", KRCVariableName.CombineKRCPath("/R1/MYPROG", "COUNTER"));
         Assert.Equal("/R1/MYPROG/COUNTER", KRCVariableName.CombineKRCPath(KRCVariableName.GetPath("/R1/MYPROG/X"), "COUNTER"));
      }
   }
}
