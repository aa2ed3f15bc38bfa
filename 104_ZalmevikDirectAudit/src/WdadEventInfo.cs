/*
 * Defines the agent's event catalog as static EventStruct fields, each built from a numeric ID and
 * a message text. IDs are offsets from one shared base, running from +0 to +16 in declaration
 * order, so the seventeen entries span 1000 through 1016. Several messages carry composite-format
 * placeholders such as {0}; the disk-space messages use {1:0.#%}, which, when formatted with
 * String.Format, multiplies a fraction by 100 and keeps at most one decimal, so 0.125 shows as
 * 12.5% and 0.1 as 10%.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit {
/// <summary>
/// Holds only static members; the first four events are static readonly, while the later ones are
/// plain static fields that any code can reassign.
/// </summary>
public class WdadEventInfo {
  /// <summary>
  /// A new event takes the next free offset, so the next one would be base + 17, giving 1017;
  /// changing this value shifts every ID in the catalog.
  /// </summary>
  public const int EVENTID_WDAD_BASE = 1000;

  /// <summary>
  /// Creates an empty instance; every event is reached through the type itself.
  /// </summary>
  public WdadEventInfo() {}

  //
  // EVENT_NOT_CONNECTED_TO_COLLECTOR
  //
  public static readonly EventStruct EVENT_NOT_CONNECTED_TO_COLLECTOR =
                                new EventStruct(
                                  EVENTID_WDAD_BASE + 0,
                                  "DirectAudit Agent is not connected to any collector.  Will retry later."
                                  );

  //
  // EVENT_RECONNECTED_TO_COLLECTOR
  //
  public static readonly EventStruct EVENT_RECONNECTED_TO_COLLECTOR =
                                new EventStruct(
                                  EVENTID_WDAD_BASE + 1,
                                  "DirectAudit Agent is now connected to '{0}'"
                                  );

  //
  // EVENT_LOW_DISK_SPACE_FOR_AUDIT
  //
  public static readonly EventStruct EVENT_LOW_DISK_SPACE_FOR_AUDIT =
                                new EventStruct(
                                  EVENTID_WDAD_BASE + 2,
                                  "Disk space check indicates that {0} currently has {1:0.#%} free, but {2:0.#%} is required for auditing."
                                    + "  Pausing auditing until more space is available."
                                     );

  //
  // EVENT_RESUME_AUDIT_AFTER_LOW_DISK
  //
  public static readonly EventStruct EVENT_RESUME_AUDIT_AFTER_LOW_DISK =
                                new EventStruct(
                                  EVENTID_WDAD_BASE + 3,
                                  "Disk space check indicates that {0} currently has {1:0.#%} free, allowing auditing to resume"
                                     );
  
  //
  // EVENT_AGENT_NO_INSTALLATION
  //
  public static EventStruct EVENT_AGENT_NO_INSTALLATION =
    new EventStruct( EVENTID_WDAD_BASE + 4,
                    "This agent is not associated with any Installation.  Please run the DirectAudit Agent Configuration Wizard" );

  //
  // EVENT_AGENT_INSTALLATION_INFO
  //
  public static EventStruct EVENT_AGENT_INSTALLATION_INFO =
    new EventStruct( EVENTID_WDAD_BASE + 5,
                    "This agent is configured via {0} for Installation '{1}'" );

  //
  // EVENT_AGENT_NO_AUDIT_STORE
  //
  public static EventStruct EVENT_AGENT_NO_AUDIT_STORE =
    new EventStruct( EVENTID_WDAD_BASE + 6,
                    "This agent is not associated with any Audit Store.  Please run the DirectAudit Agent Configuration Wizard and/or reconfigure the scope of an Audit Store to include the site or subnet of this computer" );

  //
  // EVENT_AGENT_AUDIT_STORE_INFO
  //
  public static EventStruct EVENT_AGENT_AUDIT_STORE_INFO =
    new EventStruct( EVENTID_WDAD_BASE + 7,
                    "The agent is using DirectAudit Audit Store '{0}'" );

  //
  // EVENT_AGENT_START_WASH_FAILED
  //
  public static EventStruct EVENT_AGENT_START_WASH_FAILED =
    new EventStruct( EVENTID_WDAD_BASE + 8,
                    "{0}" );

  //
  // EVENT_AGENT_WASH_EXIT_ERROR
  //
  public static EventStruct EVENT_AGENT_WASH_EXIT_ERROR =
    new EventStruct( EVENTID_WDAD_BASE + 9,
                    "{0}" );

  //
  // EVENT_AGENT_UNHANDLED_EXCEPTION
  //
  public static EventStruct EVENT_AGENT_UNHANDLED_EXCEPTION =
    new EventStruct( EVENTID_WDAD_BASE + 10,
                    "The DirectAudit Agent encountered a serious error and must stop: {0}" );

  //
  // EVENT_AGENT_STARTING
  //
  public static EventStruct EVENT_AGENT_STARTING =
    new EventStruct( EVENTID_WDAD_BASE + 11,
                    "wdad starting" );

  //
  // EVENT_AGENT_START_FAILED
  //
  public static EventStruct EVENT_AGENT_START_FAILED =
    new EventStruct( EVENTID_WDAD_BASE + 12,
                    "DirectAudit Agent was unable to start: {0}" );

  //
  // EVENT_AGENT_STOPPING
  //
  public static EventStruct EVENT_AGENT_STOPPING =
    new EventStruct( EVENTID_WDAD_BASE + 13,
                    "wdad stopping" );

  //
  // EVENT_AGENT_STOP_FAILED
  //
  public static EventStruct EVENT_AGENT_STOP_FAILED =
    new EventStruct( EVENTID_WDAD_BASE + 14,
                    "DirectAudit Agent was unable to stop gracefully: {0}" );

  //
  // EVENT_AGENT_TSSESSION_HANDLING_FAILED
  //
  public static EventStruct EVENT_AGENT_TSSESSION_HANDLING_FAILED =
    new EventStruct( EVENTID_WDAD_BASE + 15,
                    "DirectAudit Agent was unable process a 'new session' event.  Auditing of the session may be disabled: {0}" );

  //
  // EVENT_AGENT_DISCONNECTED_FROM_COLLECTOR
  //
  public static EventStruct EVENT_AGENT_DISCONNECTED_FROM_COLLECTOR =
    new EventStruct( EVENTID_WDAD_BASE + 16,
                    "DirectAudit Agent is disconnected from collector '{0}'" );
}
}
