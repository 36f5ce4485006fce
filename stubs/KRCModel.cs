// Stand-in for the robot controller's object model (namespaces BelneVel.KRCModel.*): a plain
// replacement written from the callers in src/ alone, not the controller. ControllerModel keeps KRL
// variables by full name, evaluates =expressions, finds its texts in Texts.ini and writes posted
// messages and logbook entries to standard output, which stands for the HMI's message window.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using BelneVel.KRCModel.LogBook;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.KRLDataElements;
using BelneVel.KRCModel.Robot.Variables;

namespace BelneVel.KRCModel
{
   /// <summary>
   /// The controller model that the host hands to its plug-ins.
   /// </summary>
   public interface IKRCModel
   {
      /// <summary>Gets the message window.</summary>
      MessageHandler Messages { get; }

      /// <summary>Gets the logbook.</summary>
      LogBookHandler LogBook { get; }

      /// <summary>Gets the language database.</summary>
      LanguageDatabase Language { get; }
   }

   /// <summary>
   /// The stand-in controller: the model object that a host creates and connects its panels to.
   /// GetService(typeof(IRobot)) gives its robot.
   /// </summary>
   public class ControllerModel : IKRCModel, IServiceProvider
   {
      private readonly LanguageDatabase language = new LanguageDatabase();
      private readonly LogBookHandler logBook = new LogBookHandler();
      private readonly MessageHandler messages;
      private readonly RobotModel robot = new RobotModel();

      /// <summary>
      /// Creates a controller with no variables and no program selected.
      /// </summary>
      public ControllerModel()
      {
         this.messages = new MessageHandler(this.language);
      }

      /// <summary>Gets the message window.</summary>
      public MessageHandler Messages
      {
         get { return this.messages; }
      }

      /// <summary>Gets the logbook.</summary>
      public LogBookHandler LogBook
      {
         get { return this.logBook; }
      }

      /// <summary>Gets the language database.</summary>
      public LanguageDatabase Language
      {
         get { return this.language; }
      }

      /// <summary>
      /// Gives the robot for typeof(IRobot), else null.
      /// </summary>
      public object GetService(Type serviceType)
      {
         return serviceType == typeof(IRobot) ? this.robot : null;
      }
   }

   /// <summary>
   /// An error of the controller, with the message it posts.
   /// </summary>
   public class KRCException : Exception
   {
      private readonly MessageData messageData;

      internal KRCException(int number, string key, string parameter)
         : base(key + " " + parameter)
      {
         this.messageData = new MessageData(MessageData.MessageTypes.Quiteable, "KRC", number, "Varkor", key, new string[] { parameter });
      }

      /// <summary>
      /// Gets the controller's message of this error.
      /// </summary>
      public MessageData MessageData
      {
         get { return this.messageData; }
      }
   }

   /// <summary>
   /// The controller's texts, read from Texts.ini: one section a module, key=text lines.
   /// </summary>
   public class LanguageDatabase
   {
      private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

      internal LanguageDatabase()
      {
         string module = String.Empty;
         using (StreamReader reader = new StreamReader(typeof(LanguageDatabase).Assembly.GetManifestResourceStream("Texts.ini")))
         {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
               int equals = line.IndexOf('=');
               if (line.StartsWith("["))
                  module = line.Trim('[', ']', ' ');
               else if (equals > 0 && !line.StartsWith(";"))
                  this.texts[module + "/" + line.Substring(0, equals)] = line.Substring(equals + 1);
            }
         }
      }

      /// <summary>
      /// Gives the text of key in module, or the key when there is none.
      /// </summary>
      public string GetLanguageString(string module, string key)
      {
         return GetLanguageString(module, key, new string[0]);
      }

      /// <summary>
      /// Gives the text of key in module with the parameters put in for %1, %2 ..., or the key when
      /// there is none.
      /// </summary>
      public string GetLanguageString(string module, string key, params string[] parameters)
      {
         string text;
         if (!this.texts.TryGetValue(module + "/" + key, out text))
            return key;
         // From the last parameter down, so that %1 does not replace the start of %10.
         for (int i = parameters.Length; i > 0; i--)
            text = text.Replace("%" + i, parameters[i - 1]);
         return text;
      }
   }
}

namespace BelneVel.KRCModel.Commands
{
   /// <summary>
   /// A command of a panel's command map, run by a softkey of the host.
   /// </summary>
   public class CommandItem
   {
      /// <summary>
      /// Represents the method that runs a command.
      /// </summary>
      public delegate void CommandDelegate(object[] args);

      internal readonly short Id;
      internal readonly CommandDelegate Handler;

      /// <summary>
      /// Creates a command.
      /// </summary>
      /// <param name="id">The command's number.</param>
      /// <param name="handler">What it runs.</param>
      public CommandItem(short id, CommandDelegate handler)
      {
         this.Id = id;
         this.Handler = handler;
      }
   }
}

namespace BelneVel.KRCModel.Messages
{
   /// <summary>
   /// A message of the controller's message window.
   /// </summary>
   public class MessageData
   {
      /// <summary>
      /// The kinds of message.
      /// </summary>
      public enum MessageTypes
      {
         /// <summary>An information.</summary>
         Information,
         /// <summary>A state message.</summary>
         State,
         /// <summary>A message that must be acknowledged.</summary>
         Quiteable
      }

      private readonly MessageTypes type;
      private readonly string module;
      private readonly int number;
      private readonly string source;
      private readonly string key;
      private readonly string[] parameters;

      internal MessageData(MessageTypes type, string module, int number, string source, string key, string[] parameters)
      {
         this.type = type;
         this.module = module;
         this.number = number;
         this.source = source;
         this.key = key;
         this.parameters = parameters;
      }

      internal virtual string Format(LanguageDatabase language)
      {
         return this.type + " " + this.module + " " + this.number + ": " + language.GetLanguageString(this.source, this.key, this.parameters);
      }
   }

   /// <summary>
   /// A message that asks the operator for one of its answers.
   /// </summary>
   public class DialogData : MessageData
   {
      private readonly string[] answers;

      internal DialogData(string module, int number, string source, string key, string[] answers)
         : base(MessageTypes.Quiteable, module, number, source, key, new string[0])
      {
         this.answers = answers;
      }

      internal override string Format(LanguageDatabase language)
      {
         return base.Format(language) + " [" + String.Join(" | ", this.answers) + "]";
      }
   }

   /// <summary>
   /// The controller's message window; the stand-in writes each message to standard output.
   /// </summary>
   public class MessageHandler
   {
      private readonly LanguageDatabase language;

      internal MessageHandler(LanguageDatabase language)
      {
         this.language = language;
      }

      /// <summary>
      /// Creates a message; Add posts it.
      /// </summary>
      public MessageData CreateMessage(MessageData.MessageTypes type, string module, int number, string source, string key, string[] parameters)
      {
         return new MessageData(type, module, number, source, key, parameters);
      }

      /// <summary>
      /// Creates a dialog; Add posts it.
      /// </summary>
      public DialogData CreateDialog(string module, int number, string source, string key, string[] answers)
      {
         return new DialogData(module, number, source, key, answers);
      }

      /// <summary>
      /// Posts a message and gives it back.
      /// </summary>
      public MessageData Add(MessageData message)
      {
         Console.WriteLine(message.Format(this.language));
         return message;
      }
   }
}

namespace BelneVel.KRCModel.LogBook
{
   /// <summary>
   /// An entry of the controller's logbook.
   /// </summary>
   public class LogData
   {
      /// <summary>
      /// The classes of entry.
      /// </summary>
      public enum LogClasses
      {
         /// <summary>An information.</summary>
         Info
      }

      /// <summary>
      /// The fields and kinds an entry is shown with.
      /// </summary>
      [Flags]
      public enum LogTypes
      {
         /// <summary>Field 1.</summary>
         Field1 = 1,
         /// <summary>A state.</summary>
         Status = 2
      }

      private readonly string text;

      internal LogData(string text)
      {
         this.text = text;
      }

      /// <summary>
      /// Gives the entry as one line.
      /// </summary>
      public override string ToString()
      {
         return this.text;
      }
   }

   /// <summary>
   /// The controller's logbook; the stand-in also writes each entry to standard output.
   /// </summary>
   public class LogBookHandler
   {
      private readonly List<LogData> entries = new List<LogData>();

      /// <summary>
      /// Creates an entry; Add writes it.
      /// </summary>
      public LogData CreateLog(LogData.LogClasses cls, LogData.LogTypes types, string module, uint number, string source, string key, string[] parameters)
      {
         return new LogData("LOG " + cls + " (" + types + ") " + module + " " + number + " " + source + "." + key + ": " + String.Join(" | ", parameters));
      }

      /// <summary>
      /// Keeps an entry in the logbook.
      /// </summary>
      public void Add(LogData entry)
      {
         this.entries.Add(entry);
         Console.WriteLine(entry);
      }
   }
}

namespace BelneVel.KRCModel.Robot
{
   /// <summary>
   /// A robot of the controller.
   /// </summary>
   public interface IRobot
   {
      /// <summary>Gets the interpreters: 0 the submit interpreter, 1 the robot interpreter.</summary>
      Interpreter[] Interpreters { get; }

      /// <summary>Gets the KRL variables.</summary>
      KRLVariables KRLVariables { get; }
   }

   internal sealed class RobotModel : IRobot
   {
      private readonly Interpreter[] interpreters = { new Interpreter(), new Interpreter() };
      private readonly KRLVariables variables = new KRLVariables();

      public Interpreter[] Interpreters
      {
         get { return this.interpreters; }
      }

      public KRLVariables KRLVariables
      {
         get { return this.variables; }
      }
   }

   /// <summary>
   /// An interpreter of the controller, running the selected program.
   /// </summary>
   public class Interpreter
   {
      /// <summary>
      /// Represents the method that handles ProIPChanged.
      /// </summary>
      public delegate void ProIPChangedEventHandler(object sender, ProIPChangedEventArgs ea);

      /// <summary>
      /// Tells where the program pointer now is.
      /// </summary>
      public class ProIPChangedEventArgs : EventArgs
      {
         private readonly ProgramPointer newIP;

         internal ProIPChangedEventArgs(ProgramPointer newIP)
         {
            this.newIP = newIP;
         }

         /// <summary>
         /// Gets the program pointer, null when no program is selected.
         /// </summary>
         public ProgramPointer NewIP
         {
            get { return this.newIP; }
         }
      }

      /// <summary>
      /// Raised when the program pointer moves to another program, or none.
      /// </summary>
      public event ProIPChangedEventHandler ProIPChanged;

      /// <summary>
      /// Host side: selects a program, or none, and raises ProIPChanged.
      /// </summary>
      /// <param name="fullName">The program's module in KRC notation, e.g. /R1/MYPROG, or null.</param>
      public void SelectProgram(string fullName)
      {
         if (this.ProIPChanged != null)
            this.ProIPChanged(this, new ProIPChangedEventArgs(fullName == null ? null : new ProgramPointer(new LinePragma(fullName))));
      }
   }

   /// <summary>
   /// The program pointer of an interpreter.
   /// </summary>
   public class ProgramPointer
   {
      private readonly LinePragma linePragma;

      internal ProgramPointer(LinePragma linePragma)
      {
         this.linePragma = linePragma;
      }

      /// <summary>Gets where in the source the pointer is.</summary>
      public LinePragma LinePragma
      {
         get { return this.linePragma; }
      }
   }

   /// <summary>
   /// A place in a program's source.
   /// </summary>
   public class LinePragma
   {
      private readonly string fullName;

      internal LinePragma(string fullName)
      {
         this.fullName = fullName;
      }

      /// <summary>Gets the module in KRC notation, e.g. /R1/MYPROG.</summary>
      public string FullName
      {
         get { return this.fullName; }
      }
   }
}

namespace BelneVel.KRCModel.Robot.KRLDataElements
{
   /// <summary>
   /// The value of a KRL variable.
   /// </summary>
   public class KRLValue
   {
      private readonly string text;

      internal KRLValue(string text)
      {
         this.text = text;
      }

      /// <summary>
      /// Gives the value's text.
      /// </summary>
      public override string ToString()
      {
         return this.text;
      }
   }
}

namespace BelneVel.KRCModel.Robot.Variables
{
   /// <summary>
   /// The controller's KRL variables, kept by full name, case-insensitively.
   /// </summary>
   public class KRLVariables
   {
      private static readonly Regex identifier = new Regex(@"(?<![\w$])[A-Z_$][\w$]*", RegexOptions.IgnoreCase);
      private static readonly string[] keywords = { "AND", "OR", "NOT", "TRUE", "FALSE" };

      private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      internal readonly List<VariableInfo> Followers = new List<VariableInfo>();

      /// <summary>
      /// Gives a VariableInfo that follows the variable, declared or not.
      /// </summary>
      public VariableInfo this[string fullName]
      {
         get { return new VariableInfo(this, fullName); }
      }

      /// <summary>
      /// Evaluates input, "=" and an expression over the variables, and gives the result's text.
      /// </summary>
      /// <exception cref="KRCException">A variable is not declared, or the expression cannot be evaluated.</exception>
      public string ShowExpression(string input)
      {
         string expression = input.Substring(1);
         string substituted = identifier.Replace(expression, delegate(Match m)
         {
            return Array.IndexOf(keywords, m.Value.ToUpperInvariant()) >= 0 ? m.Value : Read(m.Value);
         });
         try
         {
            return Convert.ToString(new DataTable().Compute(substituted.Replace("==", "="), null), CultureInfo.InvariantCulture);
         }
         catch (Exception)
         {
            throw new KRCException(3, "ExpressionInvalid", expression);
         }
      }

      internal string Read(string fullName)
      {
         string value;
         if (!this.values.TryGetValue(Key(fullName), out value))
            throw new KRCException(1, "VarUndeclared", fullName);
         return value;
      }

      internal void Write(string fullName, string value)
      {
         string key = Key(fullName);
         string text = value.Trim();
         string old;
         if (text.Length == 0)
            throw new KRCException(2, "ValueMissing", fullName);
         if (this.values.TryGetValue(key, out old) && old == text)
            return;
         this.values[key] = text;
         foreach (VariableInfo info in this.Followers.ToArray())
         {
            if (String.Equals(Key(info.Name), key, StringComparison.OrdinalIgnoreCase))
               info.OnChanged(text);
         }
      }

      /// <summary>
      /// The key of a full name: a path in Windows notation (krc:\R1\MOD\) or in KRC notation with
      /// or without /R1 becomes /R1/MOD/.
      /// </summary>
      private static string Key(string fullName)
      {
         int index = fullName.IndexOf('[');
         int separator = fullName.LastIndexOfAny(new char[] { '/', '\\' }, index < 0 ? fullName.Length - 1 : index);
         if (separator < 0)
            return fullName;
         string[] path = fullName.Substring(0, separator).Split('/', '\\');
         return "/R1/" + path[path.Length - 1] + "/" + fullName.Substring(separator + 1);
      }
   }

   /// <summary>
   /// Follows one KRL variable of the controller until it is disposed.
   /// </summary>
   public class VariableInfo : IDisposable
   {
      private readonly KRLVariables variables;
      private readonly string name;
      private KRLValue adsValue;

      internal VariableInfo(KRLVariables variables, string name)
      {
         this.variables = variables;
         this.name = name;
         variables.Followers.Add(this);
      }

      /// <summary>
      /// Raised whenever the controller's value changes, after ADSValue took it.
      /// </summary>
      public event EventHandler Changed;

      /// <summary>
      /// Gets the name as asked for.
      /// </summary>
      public string Name
      {
         get { return this.name; }
      }

      /// <summary>
      /// Gets the value as last read, null before the first read.
      /// </summary>
      public KRLValue ADSValue
      {
         get { return this.adsValue; }
      }

      /// <summary>
      /// Writes the text into the controller's variable, declaring it when there is none yet.
      /// </summary>
      public string RawValue
      {
         set { this.variables.Write(this.name, value); }
      }

      /// <summary>
      /// Reads the controller's current value.
      /// </summary>
      /// <exception cref="KRCException">No variable of that name exists.</exception>
      public void Refresh()
      {
         this.adsValue = new KRLValue(this.variables.Read(this.name));
      }

      /// <summary>
      /// Stops following the variable.
      /// </summary>
      public void Dispose()
      {
         this.variables.Followers.Remove(this);
      }

      internal void OnChanged(string value)
      {
         this.adsValue = new KRLValue(value);
         if (this.Changed != null)
            this.Changed(this, EventArgs.Empty);
      }
   }
}
