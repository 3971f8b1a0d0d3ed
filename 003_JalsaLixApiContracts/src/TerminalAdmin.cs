using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    // The device <-> server monitor & command channel. A device checks in, returns the
    // answers to commands it got last time, and the server hands back anything new to run.

    public class TerminalCommand_Api
    {
        /// <summary>the server's command id — the device echoes it back as the answer's id</summary>
        public string id
        {
            get;
            set;
        }

        /// <summary>what to do</summary>
        public string name
        {
            get;
            set;
        }

        /// <summary>the person behind a dashboard request</summary>
        public string asked_by
        {
            get;
            set;
        }

        /// <summary>seconds the device may take to answer</summary>
        public int answer_within_sec
        {
            // After this many seconds the device is late with its answer.
            get;
            set;
        }

        /// <summary>the command's settings</summary>
        public string args
        {
            // Serialized settings for the command, such as TerminalDiagnosticsArgs_Api,
            // TerminalSendLogsArgs_Api or TerminalInstallUpdateArgs_Api.
            get;
            set;
        }
    }

    public class TerminalAnswer_Api
    {
        /// <summary>the id of the command this answer belongs to</summary>
        public string id
        {
            get;
            set;
        }

        public string status
        {
            get;
            set;
        }

        /// <summary>a short line for the dashboard</summary>
        public string message
        {
            get;
            set;
        }

        /// <summary>which part of a long answer this is</summary>
        public int part
        {
            get;
            set;
        }

        /// <summary>true when another part follows</summary>
        public bool more
        {
            get;
            set;
        }

        /// <summary>the payload</summary>
        public string data
        {
            // The answer payload; for a long answer, the parts are joined in part order.
            get;
            set;
        }
    }

    /// <summary>
    /// One check-in sends the answers to the commands from the last one and says what this device
    /// can do; the reply holds only commands the device has not had yet.
    /// </summary>
    public class TerminalCheckInRequest_Api
    {
        /// <summary>
        /// Nullable, so a device can leave the channel unset.
        /// </summary>
        public int? channel
        {
            get;
            set;
        }

        /// <summary>the command names this device can carry out</summary>
        public List<string> can
        {
            // Only names listed here should be sent to the device as commands.
            get;
            set;
        }

        /// <summary>answers to the previous check-in's commands</summary>
        public List<TerminalAnswer_Api> answers
        {
            // An answer that does not fit goes as several entries with the same id, counted by
            // part, with more true on all but the last.
            get;
            set;
        }
    }

    public class TerminalCheckInResponse_Api : BaseApiResponse
    {
        /// <summary>new commands for the device to run</summary>
        public List<TerminalCommand_Api> commands
        {
            get;
            set;
        }

        /// <summary>
        /// A flag from the server for the device's check-ins.
        /// </summary>
        public bool off
        {
            get;
            set;
        }
    }

    public class TerminalDiagnostics_Api
    {
        /// <summary>the machine name the check ran on</summary>
        public string hostname
        {
            get;
            set;
        }

        /// <summary>when the check ran</summary>
        public string checked_at
        {
            get;
            set;
        }

        /// <summary>how many seconds the check took</summary>
        public int seconds
        {
            get;
            set;
        }

        /// <summary>the machine report</summary>
        public string system
        {
            get;
            set;
        }

        /// <summary>the hardware test</summary>
        public string devices
        {
            get;
            set;
        }

        /// <summary>
        /// True when the report went to support.
        /// </summary>
        public bool sent
        {
            get;
            set;
        }
    }

    public class TerminalDiagnosticsArgs_Api
    {
        /// <summary>send the report to support right away</summary>
        public bool send_to_support
        {
            get;
            set;
        }

        /// <summary>who asked and why</summary>
        public string note
        {
            get;
            set;
        }
    }

    public class TerminalSendLogsArgs_Api
    {
        /// <summary>all the device's logs, not only today's</summary>
        public bool all_logs
        {
            get;
            set;
        }
    }

    public class TerminalSendLogs_Api
    {
        public string where
        {
            get;
            set;
        }
    }

    public class TerminalInstallUpdateArgs_Api
    {
        /// <summary>the version to install</summary>
        public string version
        {
            get;
            set;
        }

        /// <summary>
        /// force and check_only are separate flags on one update command.
        /// </summary>
        public bool force
        {
            get;
            set;
        }

        /// <summary>only check, install nothing</summary>
        public bool check_only
        {
            get;
            set;
        }
    }

    /// <summary>
    /// What the device reports back on an update: the version running, the version downloaded, and
    /// whether it is installing or was refused.
    /// </summary>
    public class TerminalInstallUpdate_Api
    {
        public string hostname
        {
            get;
            set;
        }

        public string running
        {
            get;
            set;
        }

        public string downloaded
        {
            get;
            set;
        }

        public string unavailable
        {
            get;
            set;
        }

        public bool installing
        {
            get;
            set;
        }

        public string signed_in
        {
            get;
            set;
        }

        public string answer
        {
            get;
            set;
        }

        public string refused
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Asks for a code that pairs a till; the override fields let another person's PIN approve.
    /// </summary>
    public class TillPairingCodeRequest_Api : IOverridable_Api
    {
        public Guid cr_id
        {
            get;
            set;
        }

        public string override_pin
        {
            get;
            set;
        }

        public Guid? override_user_id
        {
            get;
            set;
        }
    }

    public class TillPairingCodeResponse_Api : BaseApiResponse
    {
        public string code
        {
            get;
            set;
        }

        /// <summary>
        /// The code stops working at this Unix time.
        /// </summary>
        public long expires_unix
        {
            get;
            set;
        }

        public int cr_nr
        {
            get;
            set;
        }

        public string cr_title
        {
            get;
            set;
        }

        public string service_machine
        {
            get;
            set;
        }

        public string internet_base_url
        {
            get;
            set;
        }

        /// <summary>
        /// The licence data given with the pairing code.
        /// </summary>
        public DeviceLicence_Api licence
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The device presents the code with its own details to pair as the till.
    /// </summary>
    public class TillPairRequest_Api
    {
        public string code
        {
            get;
            set;
        }

        /// <summary>
        /// secret goes along with code in the pair request.
        /// </summary>
        public string secret
        {
            get;
            set;
        }

        public string host_name
        {
            get;
            set;
        }

        public string app_version
        {
            get;
            set;
        }

        public string device_kind
        {
            get;
            set;
        }

        public string platform
        {
            get;
            set;
        }
    }

    public class TillPairResponse_Api : BaseApiResponse
    {
        public Guid cr_id
        {
            get;
            set;
        }

        public int cr_nr
        {
            get;
            set;
        }

        public string cr_title
        {
            get;
            set;
        }

        public string company_name
        {
            get;
            set;
        }

        public int? cr_type
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Undoes the pairing of the till given by cr_id, with PIN approval from the override fields.
    /// </summary>
    public class TillUnpairRequest_Api : IOverridable_Api
    {
        public Guid cr_id
        {
            get;
            set;
        }

        public string override_pin
        {
            get;
            set;
        }

        public Guid? override_user_id
        {
            get;
            set;
        }
    }
}
