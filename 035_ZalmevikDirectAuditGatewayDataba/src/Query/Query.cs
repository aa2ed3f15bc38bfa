/*
 * Declares the query vocabulary for the gateway database: a column layout for agent connection
 * status, the kinds of value a query property can hold, and the keyword strings for grouping and
 * for predicate criteria. The predicate namespace keeps four parallel classes whose field names
 * line up, so one field name gives the parse keyword, the criteria label, the help text and the
 * caption of the same criterion. No code runs here; every value is a compile-time constant, and
 * because C# copies const values into the assemblies that use them, changing one needs those users
 * rebuilt.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
  /// <summary>
  /// Members take implicit values by order, AgentSid 0 and AgentConnected 1, and the stored
  /// procedures cite columns by such (int) values, so a member added anywhere but the end renumbers
  /// the ones after it.
  /// </summary>
  [Table("AgentConnectedStatus", true)]
  internal enum AgentConnectedStatus
  {
    [Column(SqlDbType.VarBinary)]
    AgentSid,
    [Column(SqlDbType.Bit)]
    AgentConnected,
  }

  /// <summary>
  /// Values run from 0 for String to 5 for Enumeration in declaration order; inserting a member
  /// shifts every later value wherever the number, not the name, is kept.
  /// </summary>
  public enum PropertyType
  {
    String,
    Integer,
    Float,
    DateTime,
    Boolean,
    Enumeration,
  }
}

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Groups
{
  /// <summary>
  /// Four of these five spellings equal a predicate keyword (machine, user, auditstore, group);
  /// Date is the exception, since the predicate keywords use time instead.
  /// </summary>
  public static class Keywords
  {
    public const string Machine = "machine";
    public const string Date = "date";
    public const string User = "user";
    public const string AuditStore = "auditstore";
    public const string Group = "group";
  }
}

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
  /// <summary>
  /// Several keywords come in pairs such as Machine and EventMachine or Time and EventTime, and the
  /// Event variants have no field in the three classes below, which hold one field per criterion.
  /// The field name is not always the keyword: CommandName is inputcommand, CommandTime is
  /// inputcommandtime and SessionSize is size.
  /// </summary>
  public static class Keywords
  {
    public const string Machine = "machine";
    public const string EventMachine = "eventmachine";
    public const string Time = "time";
    public const string EventTime = "eventtime";
    public const string User = "user";
    public const string EventUser = "eventuser";
    public const string AuditStore = "auditstore";
    public const string EventAuditStore = "eventauditstore";
    public const string Text = "text";
    public const string Command = "command";
    public const string Module = "module";
    public const string Comment = "comment";
    public const string State = "state";
    public const string Review = "review";
    public const string CommandName = "inputcommand";
    public const string CommandTime = "inputcommandtime";
    public const string Group = "group";
    public const string EventGroup = "eventgroup";
    public const string SessionId = "sessionid";
    public const string ClientName = "clientname";
    public const string DisplayName = "displayname";
    public const string SessionSize = "size";
    public const string FileName = "filename";
    public const string AccessType = "accesstype";
    public const string Account = "account";
    public const string Tty = "tty";
  }

  /// <summary>
  /// Criteria labels mostly repeat the keyword, but Text becomes parameter, Module becomes
  /// application, and SessionId and ClientName switch to spaced, capitalised forms.
  /// </summary>
  public static class KeywordsCriteriaDisplay
  {
    public const string Machine = "machine";
    public const string Time = "time";
    public const string User = "user";
    public const string AuditStore = "auditstore";
    public const string Text = "parameter";
    public const string Command = "command";
    public const string Module = "application";
    public const string Comment = "comment";
    public const string State = "state";
    public const string Review = "review";
    public const string CommandName = "inputcommand";
    public const string CommandTime = "inputcommandtime";
    public const string Group = "group";
    public const string SessionId = "Session Id";
    public const string ClientName = "Client Name";
    public const string DisplayName = "displayname";
    public const string SessionSize = "size";
    public const string FileName = "";
    public const string AccessType = "";
    public const string Account = "account";
    public const string Tty = "tty";
  }

  /// <summary>
  /// Non-empty entries embed \r\n line breaks (Command and CommandName also use a bare \n) and
  /// escaped quotes, so the text spans several lines and keeps its sample terms quoted when shown
  /// as written.
  /// </summary>
  public static class KeywordsDescription
  {
    public const string Machine = "";
    public const string Time = "";
    public const string User = "";
    public const string AuditStore = "";
    public const string Text = "For Example:\r\nType \"file1.docx\" to search for sessions where Microsoft Word was used to edit a document named \"file1.docx\";\r\nor type \"--verbose\" to search for sessions where the UNIX command included the \"--verbose\" parameter.";
    public const string Command = "For Example:\r\nType a search phrase (dacontrol --enable) to search for sessions where the string \"dacontrol --enable\" was returned as output.\nTo search multiple phrases, enter each one on separate line.\n\r\n";
    public const string Module = "For Example:\r\nType \"Microsoft Word\" or \"Winword\" to search for sessions where the Microsoft Word was used.\r\n\r\n\r\n\r\n";
    public const string Comment = "";
    public const string State = "";
    public const string Review = "";
    public const string CommandName = "For Example:\r\nType a search phrase (dacontrol) to search for sessions where the UNIX command \"dacontrol\" was used.\n\r\n";
    public const string CommandTime = "";
    public const string Group = "";
    public const string SessionId = "Search by Session Id (GUID string format).";
    public const string ClientName = "";
    public const string DisplayName = "";
    public const string SessionSize = "Search by Session's size on disk (in Kilobytes).";
    public const string FileName = "";
    public const string AccessType = "";
    public const string Account = "";
    public const string Tty = "";
  }

  /// <summary>
  /// Captions are the form a user reads for each criterion, for example Module shown as Windows
  /// Applications and Command as Unix Outputs and Commands.
  /// </summary>
  public static class KeywordsDisplay
  {
    public const string Machine = "Machine";
    public const string Time = "Session Time";
    public const string User = "User";
    public const string AuditStore = "Auditstore";
    public const string Text = "Parameters of Commands and Applications";
    public const string Command = "Unix Outputs and Commands";
    public const string Module = "Windows Applications";
    public const string Comment = "Comment";
    public const string State = "State";
    public const string Review = "Review Status";
    public const string CommandName = "Unix Command Name";
    public const string CommandTime = "Unix Command Time";
    public const string Group = "Group";
    public const string SessionId = "Session Id";
    public const string ClientName = "Client Name";
    public const string DisplayName = "User Display Name";
    public const string SessionSize = "Session Size";
    public const string FileName = "";
    public const string AccessType = "";
    public const string Account = "Account";
    public const string Tty = "Tty";
  }
}
