/*
 * Pins down the rules that the panel's jobs rest on. These cover how KRCVariableName validates,
 * splits and joins names, and how HistoryComboBox orders, trims and restores entries. They also
 * cover how the panel reports failed special input, undeclared variables, bad writes and repeated
 * watch changes. The name tests call static methods and need no Host. The history test uses a bare
 * Form. The rest drive a Host and assert on its output text and shown value.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BelneVel.VarCorr.Tests
{
   /// <summary>
   /// The rules, branches and error paths that the jobs rest on.
   /// </summary>
   public class RuleTests
   {
      /// <summary>
      /// Each row gives a full name with its expected path type, path and bare name. The path keeps
      /// its trailing separator, lower case and a .src module are accepted, and names without a
      /// path may carry indices or member access.
      /// </summary>
      [Theory]
      [InlineData("/R1/MOD/VAR", KRCVariableName.PathType.Krc, "/R1/MOD/", "VAR")]
      [InlineData("/MOD/VAR", KRCVariableName.PathType.Krc, "/MOD/", "VAR")]
      [InlineData("/r1/mod.src/var", KRCVariableName.PathType.Krc, "/r1/mod.src/", "var")]
      [InlineData(@"krc:\R1\FOLDER\MOD\VAR", KRCVariableName.PathType.Win, @"krc:\R1\FOLDER\MOD\", "VAR")]
      [InlineData("VAR", KRCVariableName.PathType.None, "", "VAR")]
      [InlineData("ARR[1,2]", KRCVariableName.PathType.None, "", "ARR[1,2]")]
      [InlineData("$POS_ACT.X", KRCVariableName.PathType.None, "", "$POS_ACT.X")]
      public void WellFormedNamesSplitIntoPathAndName(string fullName, KRCVariableName.PathType type, string path, string name)
      {
         string found;
         Assert.True(KRCVariableName.IsValidName(fullName));
         Assert.Equal(type, KRCVariableName.GetPathType(fullName, out found));
         Assert.Equal(path, found);
         Assert.Equal(path, KRCVariableName.GetPath(fullName));
         // HasPath must be true exactly when the expected path is non-empty.
         Assert.Equal(path.Length > 0, KRCVariableName.HasPath(fullName));
         Assert.Equal(name, KRCVariableName.GetName(fullName));
      }

      /// <summary>
      /// Rejected forms are a leading digit, a space, a path with no name, a trailing dot, empty
      /// text and a 25-character name. Each gives type None, an empty path and an empty name.
      /// </summary>
      [Theory]
      [InlineData("1VAR")]
      [InlineData("MY VAR")]
      [InlineData("/R1/MOD/")]
      [InlineData("POS.")]
      [InlineData("")]
      [InlineData("ABCDEFGHIJKLMNOPQRSTUVWXY")]
      public void IllFormedNamesHaveNoPathAndNoName(string fullName)
      {
         string found;
         Assert.False(KRCVariableName.IsValidName(fullName));
         Assert.Equal(KRCVariableName.PathType.None, KRCVariableName.GetPathType(fullName, out found));
         Assert.Equal("", found);
         Assert.False(KRCVariableName.HasPath(fullName));
         Assert.Equal("", KRCVariableName.GetName(fullName));
      }

      /// <summary>
      /// Joining only happens for a well-formed second part without its own path. An ill-formed
      /// name or one with a path comes back unchanged, a krc:\ path is joined with a backslash, and
      /// MOD, which is not a path, is dropped.
      /// </summary>
      [Theory]
      [InlineData("", "1VAR", "1VAR")]
      [InlineData("/R1/MOD", "1VAR", "1VAR")]
      [InlineData("/R1/MOD", "/R1/OTHER/VAR", "/R1/OTHER/VAR")]
      [InlineData(@"krc:\R1\MOD", "VAR", @"krc:\R1\MOD\VAR")]
      [InlineData("MOD", "VAR", "VAR")]
      public void CombineKRCPathJoinsOnlyAPathAndANameWithoutPath(string path1, string path2, string combined)
      {
         Assert.Equal(combined, KRCVariableName.CombineKRCPath(path1, path2));
      }

      [Fact]
      public void CombineKRCPathRefusesNull()
      {
         // Each null argument throws ArgumentNullException naming that parameter.
         Assert.Equal("path1", Assert.Throws<ArgumentNullException>(() => KRCVariableName.CombineKRCPath(null, "VAR")).ParamName);
         Assert.Equal("path2", Assert.Throws<ArgumentNullException>(() => KRCVariableName.CombineKRCPath("/R1/MOD", null)).ParamName);
      }

      [Fact]
      public void HistoryKeepsNewestFirstWithoutDuplicatesOrEmptiesAndUpToMaxDropDownItems()
      {
         // Host.ForgetHistory runs first so that the reload below can be judged only on what this
         // test saves.
         Host.ForgetHistory();
         using (Form form = new Form())
         {
            HistoryComboBox box = new HistoryComboBox();
            box.Name = "box";
            // With MaxDropDownItems 3, the inputs A, B, C, B, "", D give D, B, C. The second B
            // moves to the front, the empty entry is skipped, and A falls off when D makes four.
            box.MaxDropDownItems = 3;
            form.Name = "HistoryTest";
            form.Controls.Add(box);
            foreach (string text in new[] { "A", "B", "C", "B", "", "D" })
               Host.Return(box, text);
            Assert.Equal(new object[] { "D", "B", "C" }, box.Items.Cast<object>());

            box.SaveHistory();
            // A new box with the same name, added to the same form, must get the saved list back
            // once it gains a parent, which the ParentChanged flag confirms.
            HistoryComboBox again = new HistoryComboBox();
            again.Name = "box";
            bool parentChanged = false;
            again.ParentChanged += delegate { parentChanged = true; };
            form.Controls.Remove(box);
            form.Controls.Add(again);
            Assert.True(parentChanged);
            Assert.Equal(new object[] { "D", "B", "C" }, again.Items.Cast<object>());
         }
      }

      [Fact]
      public void SpecialInputThatFailsPostsAMessage()
      {
         using (Host host = new Host())
         {
            // An unknown message number, an expression with a syntax error and one naming an
            // undeclared variable each post a message, and the value ends empty.
            host.Enter("cbxVarName", "&abc");
            Assert.Contains("Information VAR 1: Message number unknown: &abc", host.Output);
            host.Enter("cbxVarName", "=1+");
            Assert.Contains("Expression cannot be evaluated: 1+", host.Output);
            host.Enter("cbxVarName", "=NOPE+1");
            Assert.Contains("Variable NOPE is not declared", host.Output);
            Assert.Equal("", host.Value);
         }
      }

      [Fact]
      public void AnUndeclaredVariablePostsTheControllersMessageAndAnEmptyOrIllFormedNameOnlyClears()
      {
         using (Host host = new Host())
         {
            host.Write("COUNTER", "5");
            // A readable variable is loaded before each bad name, so the empty value afterwards
            // shows a clearing rather than a value never filled.
            host.Enter("cbxVarName", "COUNTER");
            host.Enter("cbxVarName", "NOPE");
            Assert.Contains("Quiteable KRC 1: Variable NOPE is not declared", host.Output);
            Assert.Equal("", host.Value);

            host.Enter("cbxVarName", "COUNTER");
            host.Enter("cbxVarName", "");
            Assert.Equal("", host.Value);
            host.Enter("cbxVarName", "COUNTER");
            host.Enter("cbxVarName", "1BAD");
            Assert.Equal("", host.Value);
            // An ill-formed name clears the value without posting any message that names it.
            Assert.DoesNotContain("1BAD", host.Output);
         }
      }

      [Fact]
      public void ABadWritePostsTheControllersMessageAndAnIllFormedNameWritesNothing()
      {
         using (Host host = new Host())
         {
            // A blank value is rejected with the controller's message. An ill-formed name writes
            // nothing and logs no logSetVar line.
            host.Panel.ChangeCurrentValue("COUNTER", " ");
            Assert.Contains("Quiteable KRC 2: No value given for COUNTER", host.Output);
            Assert.Equal("", host.Value);

            host.Panel.ChangeCurrentValue("1BAD", "5");
            Assert.DoesNotContain("logSetVar", host.Output);
            Assert.Equal("", host.Value);
         }
      }

      [Fact]
      public void SettingTwiceKeepsOneWatchAndMovingToAnotherVariableDropsIt()
      {
         using (Host host = new Host())
         {
            host.Write("A", "1");
            host.Write("B", "1");
            // Two Sets and one Remove must leave no watch, so the write of 2 is not shown. Later,
            // NoChange on B after Set on A drops the watch on A, so the write of 3 is not shown
            // either.
            host.Panel.ChangeCurrentVariable("A", VarCorr.ModifySetInfo.Set);
            host.Panel.ChangeCurrentVariable("A", VarCorr.ModifySetInfo.Set);
            host.Panel.ChangeCurrentVariable("A", VarCorr.ModifySetInfo.Remove);
            host.Write("A", "2");
            Assert.Equal("1", host.Value);

            host.Panel.ChangeCurrentVariable("A", VarCorr.ModifySetInfo.Set);
            host.Panel.ChangeCurrentVariable("B", VarCorr.ModifySetInfo.NoChange);
            Assert.False(host.WatchShown);
            host.Write("A", "3");
            Assert.Equal("1", host.Value);
         }
      }
   }
}
