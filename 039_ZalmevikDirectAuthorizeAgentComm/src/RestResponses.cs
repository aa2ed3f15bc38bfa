/*
 * Declares the classes that JSON replies from a REST service are read into: each [JsonProperty]
 * attribute ties a C# member to a response key, so Newtonsoft.Json can fill an instance when a
 * reply body is deserialized into that class. Most replies share a success flag, message and error
 * fields, plus a typed Result that holds the endpoint-specific payload. The call, challenge and
 * authentication replies, and their nested results, also derive from Serializable. They write
 * themselves value by value to a SimpleBinaryWriter and read back from a SimpleBinaryReader in the
 * same order. Each ToString override builds a one-line text summary through SafeFormat.Format, and
 * SiteCheckResponse masks its one-time code in that summary.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

using Zalmevik.Garratia;
using Newtonsoft.Json;

// For the namespace I am using the FQDN of the component and then
// "Common", "Source" or "Impl" depending on the part of the 
// component project you are working within. This is helpful
// to avoid type collisions when bringing multiple CFW sourced
// modules together.
namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Declares no fields or methods of its own and serves only as an outer scope, so every
    /// response type is reached as RestResponses.X; QueryResult even names its element type in full
    /// as RestResponses.QueryResponse.Entity. An instance of RestResponses itself carries no data.
    /// </summary>
    public class RestResponses
    {


        #region Response Base

        //
        // Base Class for Response
        //

        public abstract class Response : Serializable
        {
        }

        #endregion

        #region Site Check Responses

        //
        // This class is used to hold information about /Security/SiteCheck
        // HTTP responses
        //
        public class SiteCheckResponse
        {
            //
            // 'result' property
            //
            [JsonProperty("result")]
            public string Result { get; set; }

            //
            // 'otc' property
            //
            [JsonProperty("otc")]
            public string Otp { get; set; }

            //
            // Convert SiteCheckResponse to a string
            //
            // Returns SiteCheckResponse as a string
            //
            public override string ToString()
            {
                // Result goes straight through NoneIfNullOrEmpty, but Otp takes one of two paths:
                // a non-empty code is replaced by the literal "<hidden>", and only a null or empty
                // code reaches NoneIfNullOrEmpty. For example, Otp = "123456" prints as
                // Otp='<hidden>', so the code's characters never reach this string; keep that
                // branch if the format is changed.
                return SafeFormat.Format("(Result='{0}', Otp='{1}')",
                                             // Site check result
                                             Utilities.NoneIfNullOrEmpty(Result),
                                             // One-time password, never shown in clear
                                             String.IsNullOrEmpty(Otp) ? Utilities.NoneIfNullOrEmpty(Otp) : "<hidden>");
            }
        }

        #endregion

        #region Generate OTP Responses

        //
        // This class is used to hold information about /Security/GetOTPForUser
        // HTTP responses
        //
        public class OtpResponse
        {
            //
            // Checks if the request was successful.
            //
            [JsonProperty("success")]
            public bool Success { get; set; }

            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public OtpResult Result { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }

            //
            // 'MessageID' property
            //
            [JsonProperty("MessageID")]
            public string MessageId { get; set; }

            //
            // 'Exception' property
            //
            [JsonProperty("Exception")]
            public string Exception { get; set; }

            //
            // 'ErrorID' property
            //
            [JsonProperty("ErrorID")]
            public string ErrorId { get; set; }

            //
            // 'ErrorCode' property
            //
            [JsonProperty("ErrorCode")]
            public string ErrorCode { get; set; }

            //
            // 'InnerExceptions' property
            //
            [JsonProperty("InnerExceptions")]
            public string InnerExceptions { get; set; }

            //
            // Convert OtpResponse to a string
            //
            // Returns OtpResponse as a string
            //
            public override string ToString()
            {
                return SafeFormat.Format("(Success={0}, Result={1}, Message='{2}', MessageID='{3}', Exception='{4}', ErrorID='{5}', ErrorCode='{6}', InnerExceptions='{7}')",
                                                      // Success
                                                      Success,
                                                      // OTP result
                                                      Result == null ? "<none>" : Result.ToString(),
                                                      // The 'Message' data
                                                      Utilities.NoneIfNullOrEmpty(Message),
                                                      // The 'MessageID' data
                                                      Utilities.NoneIfNullOrEmpty(MessageId),
                                                      // The 'exception' data
                                                      Utilities.NoneIfNullOrEmpty(Exception),
                                                      // The 'ErrorID' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorId),
                                                      // The 'ErrorCode' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorCode),
                                                      // The 'InnerExceptions' data
                                                      Utilities.NoneIfNullOrEmpty(InnerExceptions));
            }
        }

        //
        // This class is used to hold information about the nested 'result' field
        // of a /Security/GetOTPForUser HTTP response
        //
        public class OtpResult
        {
            //
            // 'DisplayName' property
            //
            [JsonProperty("DisplayName")]
            public string DisplayName { get; set; }

            //
            // 'User' property
            //
            [JsonProperty("User")]
            public string User { get; set; }

            //
            // Convert OtpResult to a string
            //
            // Returns OtpResult as a string
            //
            public override string ToString()
            {
                // Both members are flat strings, so nothing nests further: a result with
                // DisplayName "svc-admin" and an empty User prints as (DisplayName='svc-admin',
                // User=...), with User rendered by NoneIfNullOrEmpty.
                return SafeFormat.Format("(DisplayName='{0}', User='{1}')",
                                                      // The 'DisplayName' property
                                                      Utilities.NoneIfNullOrEmpty(DisplayName),
                                                      // The 'User' property
                                                      Utilities.NoneIfNullOrEmpty(User));
            }
        }

        #endregion

        #region Issue Cert Responses

        //
        // This class is used to hold information about /Security/IssueCertForClientAuthenticationAsSaml
        // HTTP responses
        //
        public class IssueCertResponse
        {
            //
            // Checks if the request was successful.
            //
            [JsonProperty("success")]
            public bool Success { get; set; }

            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public string Result { get; set; }

            //
            // Convert IssueCertResponse to a string
            //
            // Returns a string containing some basic information about the Issue Cert Response
            //
            public override string ToString()
            {
                // Result is a plain string here, not a nested object, so it needs no null test of
                // its own and goes through NoneIfNullOrEmpty directly. This class declares only
                // Success and Result, so no message or error keys of a reply are kept or shown.
                return SafeFormat.Format("(Success={0}, Result='{1}')",
                                                       // Success
                                                       Success,
                                                       // The 'Result' property
                                                       Utilities.NoneIfNullOrEmpty(Result));
            }
        }

        #endregion  
        
        #region Call Responses

        //
        // This class is used to hold information about /Security/Call
        // HTTP responses
        //
        public class CallResponse : Response
        {
            //
            // Checks if the request was successful.
            //
            [JsonProperty("success")]
            public bool Success { get; set; }

            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public CallResult Result { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }

            //
            // 'MessageID' property
            //
            [JsonProperty("MessageID")]
            public string MessageId { get; set; }

            //
            // 'Exception' property
            //
            [JsonProperty("Exception")]
            public string Exception { get; set; }

            //
            // 'ErrorID' property
            //
            [JsonProperty("ErrorID")]
            public string ErrorId { get; set; }

            //
            // 'ErrorCode' property
            //
            [JsonProperty("ErrorCode")]
            public string ErrorCode { get; set; }

            //
            // 'InnerExceptions' property
            //
            [JsonProperty("InnerExceptions")]
            public string InnerExceptions { get; set; }

            //
            // Convert CallResponse to a string
            //
            // Returns CallResponse as a string
            //
            public override string ToString()
            {
                // Unlike the other summaries in this file, this format string has no outer
                // parentheses, and CallResult.ToString adds none either. A CallResponse therefore
                // prints as Success=..., Result=ChallengeId='...', Message=..., with the nested
                // text running straight into the rest of the line.
                return SafeFormat.Format("Success={0}, Result={1}, Message='{2}', MessageID='{3}', Exception='{4}', ErrorID='{5}', ErrorCode='{6}', InnerExceptions='{7}'",
                                                      Success,                                                          // The 'success' the data
                                                      Result == null ? "<none>" : Result.ToString(),                    // The 'Result' data
                                                      Utilities.NoneIfNullOrEmpty(Message),                             // The 'Message' data
                                                      Utilities.NoneIfNullOrEmpty(MessageId),                           // The 'MessageID' data
                                                      Utilities.NoneIfNullOrEmpty(Exception),                           // The 'exception' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorId),                             // The 'ErrorID' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorCode),                           // The 'ErrorCode' data
                                                      Utilities.NoneIfNullOrEmpty(InnerExceptions));                    // The 'InnerExceptions' data
            }

            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Writes the eight members in a fixed order: a bool, the nested CallResult, then
                // six strings. Deserialize reads them back in exactly this order and with matching
                // types. The writer is handed only values, never names, so reordering, inserting
                // or removing a write here without the same change in Deserialize shifts every
                // later value.
                simpleBinaryWriter.Write(Success);
                // Result is itself Serializable, so it is handed to the writer as a whole object
                // and its own Serialize supplies ChallengeId. Deserialize must call
                // Read<CallResult>() at this same position.
                simpleBinaryWriter.Write(Result);
                simpleBinaryWriter.Write(Message);
                simpleBinaryWriter.Write(MessageId);
                simpleBinaryWriter.Write(Exception);
                simpleBinaryWriter.Write(ErrorId);
                simpleBinaryWriter.Write(ErrorCode);
                simpleBinaryWriter.Write(InnerExceptions);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Reads the values back in the order Serialize wrote them: ReadBool for Success,
                // Read<CallResult>() for the nested result, then six ReadString calls for Message,
                // MessageId, Exception, ErrorId, ErrorCode and InnerExceptions. Every property is
                // assigned, so a reused instance keeps nothing from its earlier contents.
                Success = simpleBinaryReader.ReadBool();
                // The type argument names CallResult because that class's Serialize produced the
                // values at this position. Naming a different Serializable type would make this
                // step consume the wrong values, and every later read would be misaligned.
                Result = simpleBinaryReader.Read<CallResult>();
                Message = simpleBinaryReader.ReadString();
                MessageId = simpleBinaryReader.ReadString();
                Exception = simpleBinaryReader.ReadString();
                ErrorId = simpleBinaryReader.ReadString();
                ErrorCode = simpleBinaryReader.ReadString();
                InnerExceptions = simpleBinaryReader.ReadString();
            }
        }

        //
        // This class is used to hold information about the nested 'result' field
        // of a /Security/Call HTTP response
        //
        public class CallResult : Serializable
        {
            //
            // 'ChallengeId' property
            //
            [JsonProperty("ChallengeId")]
            public string ChallengeId { get; set; }

            //
            // Convert CallResult to a string
            //
            // Returns CallResult as a string
            //
            public override string ToString()
            {
                // Prints only the one field, without brackets, which is why a CallResponse summary
                // reads Result=ChallengeId='...'.
                return SafeFormat.Format("ChallengeId='{0}'",
                                                      // The 'ChallengeID' property
                                                      Utilities.NoneIfNullOrEmpty(ChallengeId));
            }

            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // ChallengeId is the only value in the binary form of CallResult, so the Result
                // position of a CallResponse stream carries this single string.
                simpleBinaryWriter.Write(ChallengeId);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Mirrors Serialize with one string read back into ChallengeId. Any member added
                // to CallResult must be written and read here at the same relative position.
                ChallengeId = simpleBinaryReader.ReadString();
            }
        }
        #endregion

        #region Challenge Responses

        //
        // This class is used to hold information about /Security/StartAuthentication
        // HTTP responses
        //
        public class ChallengeResponse : Response
        {
            //
            // Checks if the 'Session/StartAuthentication' request was successful.
            //
            [JsonProperty("success")]
            public bool Success { get; set; }

            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public ChallengeResult Result { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }

            //
            // 'MessageID' property
            //
            [JsonProperty("MessageID")]
            public string MessageId { get; set; }

            //
            // 'Exception' property
            //
            [JsonProperty("Exception")]
            public string Exception { get; set; }

            //
            // 'ErrorID' property
            //
            [JsonProperty("ErrorID")]
            public string ErrorId { get; set; }

            //
            // 'ErrorCode' property
            //
            [JsonProperty("ErrorCode")]
            public string ErrorCode { get; set; }

            //
            // 'InnerExceptions' property
            //
            [JsonProperty("InnerExceptions")]
            public string InnerExceptions { get; set; }

            //
            // Convert ChallengeResponse to a string
            //
            // Returns a string containing some basic information about the Challenge Response
            //
            public override string ToString()
            {
                return SafeFormat.Format("(Success={0}, Result={1}, Message='{2}', MessageID='{3}', Exception='{4}', ErrorID='{5}', ErrorCode='{6}', InnerExceptions='{7}')",
                                                      // Success
                                                      Success,
                                                      // The 'Result' property
                                                      Result == null ? "<none>" : Result.ToString(),
                                                      // The 'Message' data
                                                      Utilities.NoneIfNullOrEmpty(Message),
                                                      // The 'MessageID' data
                                                      Utilities.NoneIfNullOrEmpty(MessageId),
                                                      // The 'exception' data
                                                      Utilities.NoneIfNullOrEmpty(Exception),
                                                      // The 'ErrorID' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorId),
                                                      // The 'ErrorCode' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorCode),
                                                      // The 'InnerExceptions' data
                                                      Utilities.NoneIfNullOrEmpty(InnerExceptions));
            }

            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Uses the same layout as CallResponse.Serialize: Success, the nested Result, then
                // the six message and error strings in this order. Deserialize depends on this
                // order value for value.
                simpleBinaryWriter.Write(Success);
                // The nested ChallengeResult writes its challenge list, client hints and string
                // fields through its own Serialize, all at this position of the stream.
                simpleBinaryWriter.Write(Result);
                simpleBinaryWriter.Write(Message);
                simpleBinaryWriter.Write(MessageId);
                simpleBinaryWriter.Write(Exception);
                simpleBinaryWriter.Write(ErrorId);
                simpleBinaryWriter.Write(ErrorCode);
                simpleBinaryWriter.Write(InnerExceptions);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Reads in the order written. The ChallengeResult type argument at the second
                // position must match the object Serialize wrote there, or every ReadString after
                // it would start from misaligned data.
                Success = simpleBinaryReader.ReadBool();
                // ChallengeResult.Deserialize runs inside this call and consumes the list, the
                // hints and its strings before ReadString resumes with Message.
                Result = simpleBinaryReader.Read<ChallengeResult>();
                Message = simpleBinaryReader.ReadString();
                MessageId = simpleBinaryReader.ReadString();
                Exception = simpleBinaryReader.ReadString();
                ErrorId = simpleBinaryReader.ReadString();
                ErrorCode = simpleBinaryReader.ReadString();
                InnerExceptions = simpleBinaryReader.ReadString();
            }
        }

        //
        // This class is used to hold information about the nested 'result' field
        // of a /Security/StartAuthentication HTTP response
        //
        public class ChallengeResult : Serializable
        {
            //
            // 'Challenges' property
            //
            [JsonProperty("Challenges")]
            public List<Challenges> Challenges { get; set; }

            //
            // 'ClientHints' property
            //
            [JsonProperty("ClientHints")]
            public ClientHints ClientHints { get; set; }
            //
            // 'SessionId' property
            //
            [JsonProperty("SessionId")]
            public string SessionId { get; set; }

            //
            // 'Summary' property
            //
            [JsonProperty("Summary")]
            public string Summary { get; set; }

            //
            // 'TenantId' property
            //
            [JsonProperty("TenantId")]
            public string TenantId { get; set; }

            //
            // 'Version' property
            //
            [JsonProperty("Version")]
            public string Version { get; set; }

            //
            // 'PodFqdn' property
            //
            [JsonProperty("PodFqdn")]
            public string PodFqdn { get; set; }

            //
            // 'IdpRedirectUrl' property
            //
            [JsonProperty("IdpRedirectUrl")]
            public string IdpRedirectUrl { get; set; }

            //
            // Convert ChallengeResult to a string
            //
            // Returns ChallengeResult as a string
            //
            public override string ToString()
            {
                return SafeFormat.Format("(Challenges={0}, ClientHints='{1}', SessionId='{2}', Summary='{3}', TenantId='{4}', Version='{5}', PodFqdn='{6}', IdpRedirectUrl='{7}')",
                                                      // The 'Challenges' property
                                                      Challenges == null ? "<none>" : Challenges.ListToString(),
                                                      // The 'ClientHints' property
                                                      ClientHints == null ? "<none>" : ClientHints.ToString(),
                                                      // The 'SessionId' property
                                                      Utilities.NoneIfNullOrEmpty(SessionId),
                                                      // The 'Summary' property
                                                      Utilities.NoneIfNullOrEmpty(Summary),
                                                      // The 'TenantId' property
                                                      Utilities.NoneIfNullOrEmpty(TenantId),
                                                      // The 'Version' property
                                                      Utilities.NoneIfNullOrEmpty(Version),
                                                      // The 'PodFqdn' property
                                                      Utilities.NoneIfNullOrEmpty(PodFqdn),
                                                      // The 'IdpRedirectUrl' property
                                                      Utilities.NoneIfNullOrEmpty(IdpRedirectUrl));
            }

            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Writes the challenge list with WriteList, ClientHints as a nested object, then
                // SessionId, Summary, TenantId, Version and IdpRedirectUrl as strings. Deserialize
                // uses ReadList<Challenges>, Read<ClientHints> and five ReadString calls at the
                // matching positions, so the two sequences must keep the same length and order.
                simpleBinaryWriter.WriteList(Challenges);
                simpleBinaryWriter.Write(ClientHints);
                simpleBinaryWriter.Write(SessionId);
                simpleBinaryWriter.Write(Summary);
                simpleBinaryWriter.Write(TenantId);
                simpleBinaryWriter.Write(Version);
                simpleBinaryWriter.Write(IdpRedirectUrl);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Each Challenges element is rebuilt by its own Deserialize, which in turn reads a
                // list of ChallengeMechanism. The binary form therefore nests three levels: the
                // result, its challenge groups, and each group's mechanisms.
                Challenges = simpleBinaryReader.ReadList<Challenges>();
                // ClientHints is read as a nested object of three bools, at the position where
                // Serialize wrote it, between the challenge list and SessionId.
                ClientHints = simpleBinaryReader.Read<ClientHints>();
                SessionId = simpleBinaryReader.ReadString();
                Summary = simpleBinaryReader.ReadString();
                TenantId = simpleBinaryReader.ReadString();
                Version = simpleBinaryReader.ReadString();
                // IdpRedirectUrl is the last value read here, matching the last Write in
                // Serialize; a new string member would be appended after it on both sides.
                IdpRedirectUrl = simpleBinaryReader.ReadString();
            }
         }

        //
        // This class is used to hold information about the nested 'challenges' field
        // of a /Security/StartAuthentication HTTP response
        //
        public class Challenges : Serializable
        {
            //
            // 'Mechanisms' property
            //
            [JsonProperty("Mechanisms")]
            public List<ChallengeMechanism> Mechanisms { get; set; }

            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // A Challenges object holds only its mechanism list, so its binary form is that
                // list as written by WriteList, with each element written through
                // ChallengeMechanism.Serialize.
                simpleBinaryWriter.WriteList(Mechanisms);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Reads the list back with ChallengeMechanism as the element type, matching what
                // Serialize wrote, and replaces any list already held.
                Mechanisms = simpleBinaryReader.ReadList<ChallengeMechanism>();
            }

            //
            // Convert Challenges to a string
            //
            // Returns Challenges as a string
            //
            public override string ToString()
            {
                return SafeFormat.Format("(Mechanisms={0})",
                                                      // The Mechanisms property
                                                      Mechanisms == null ? "<none>" : Mechanisms.ListToString());
            }

        }

        //
        // This class is used to hold information about the nested '[challenges][mechanisms]'
        // fields of a /Security/StartAuthentication HTTP response.
        //
        public class ChallengeMechanism : Serializable
        {
            //
            // Constants
            //
            public const string OfflinePasscodeId = "7D64B042-9B46-4C5C-B910-4D43CABF4D00";
            /// <summary>
            /// OfflinePasscodeId above and the Name, FullName and Prompt strings here describe one
            /// mechanism as a group of four constants, in parallel with the MechanismId, Name and
            /// FullName properties of an instance. Because they are C# const values, they are
            /// copied into any assembly compiled against them, so a changed value reaches other
            /// assemblies only after those are rebuilt.
            /// </summary>
            public const string OfflinePasscodeName = "OP";
            public const string OfflinePasscodeFullName = "Offline Passcode";
            public const string OfflinePasscodePrompt = "Enter Offline Passcode";
            /// <summary>
            /// Both YubiKey groups follow the same Id, Name, FullName and Prompt pattern as the
            /// offline passcode group, and each has its own Id and Name.
            /// </summary>
            public const string YubikeySlot1OfflinePasscodeId = "CE3F1177-D568-45A1-A3CC-E439B7E68218";
            public const string YubikeySlot1OfflinePasscodeName = "YTOTP1";
            public const string YubikeySlot1OfflinePasscodeFullName = "YubiKey TOTP Slot 1";
            /// <summary>
            /// Joining string literals with + is a constant expression, so it is evaluated at
            /// compile time and the result can still be declared const; the same holds for the slot
            /// 2 prompt.
            /// </summary>
            public const string YubikeySlot1OfflinePasscodePrompt = "Querying YubiKey" + "\u2122" + " Slot 1... Please touch the key if it flashes.";
            public const string YubikeySlot2OfflinePasscodeId = "CE3F12A2-836E-4131-BD71-87F19A58F526";
            public const string YubikeySlot2OfflinePasscodeName = "YTOTP2";
            public const string YubikeySlot2OfflinePasscodeFullName = "YubiKey TOTP Slot 2";
            public const string YubikeySlot2OfflinePasscodePrompt = "Querying YubiKey" + "\u2122" + " Slot 2... Please touch the key if it flashes.";
            /// <summary>
            /// This constant and those that follow, down to OATH, are short mechanism names.
            /// MenuText matches only USER_NANME_PASSWORD, PHONE_FACTOR, SMS, EMAIL and
            /// SECURITY_QUESTION, so a mechanism named with any of the others, such as "OTP",
            /// "OATH", "OP" or "YTOTP1", gets its menu text from PromptSelectMech instead.
            /// </summary>
            public const string USER_NANME_PASSWORD = "UP";
            public const string ONE_TIME_PASS_CODE = "OTP";
            public const string PHONE_FACTOR = "PF";
            public const string SMS = "SMS";
            public const string EMAIL = "EMAIL";
            public const string PASSWORD_RESET = "RESET";
            public const string SECURITY_QUESTION = "SQ";
            /// <summary>
            /// MULTIPLE_SECURITY_QUESTIONS ("MSQ") is a separate value from SECURITY_QUESTION
            /// ("SQ"), and only "SQ" has its own case in MenuText.
            /// </summary>
            public const string MULTIPLE_SECURITY_QUESTIONS = "MSQ";
            public const string OATH = "OATH";
            /// <summary>
            /// These three values sit beside the AnswerType property, but nothing in this class
            /// compares AnswerType with them.
            /// </summary>
            public const string START_OOB_ANSWER = "StartOob";
            public const string START_TEXT_OOB_ANSWER = "StartTextOob";
            public const string TEXT_ANSWER = "Text";

            //
            // 'MechanismId' property
            //
            [JsonProperty("MechanismId")]
            public string MechanismId { get; set; }

            //
            // 'Name' property
            //
            [JsonProperty("Name")]
            public string Name { get; set; }

            //
            // 'FullName' property
            //
            [JsonProperty("FullName")]
            public string FullName { get; set; }

            //
            // 'AnswerType' property
            //
            [JsonProperty("AnswerType")]
            public string AnswerType
            {
                // Json.NET fills this auto-property from the "AnswerType" key; the class only
                // copies, serializes and prints the value and never interprets it.
                get; set;
            }

            //
            // 'Question' property
            //
            [JsonProperty("Question")]
            public string Question
            {
                // Kept as the raw string from JSON. MenuText does not read it, not even for the
                // SECURITY_QUESTION name, whose menu text is the fixed "Security Question".
                get; set;
            }

            //
            // 'PartialAddress' property
            //
            [JsonProperty("PartialAddress")]
            public string PartialAddress
            {
                // Used by the EMAIL case of MenuText after an @ sign, so a mechanism with
                // PartialAddress "example.com" is listed as Email... @example.com.
                get; set;
            }

            //
            // 'PartialDeviceAddress' property
            //
            [JsonProperty("PartialDeviceAddress")]
            public string PartialDeviceAddress
            {
                // MenuText shows this value for the SMS name, not PartialPhoneNumber, so an SMS
                // mechanism that has a phone number but no PartialDeviceAddress shows no digits
                // after its dash.
                get; set;
            }

            //
            // 'PartialPhoneNumber' property
            //
            [JsonProperty("PartialPhoneNumber")]
            public string PartialPhoneNumber
            {
                // Read only by the PHONE_FACTOR ("PF") case of MenuText, which places it after the
                // escaped character and a dash.
                get; set;
            }

            //
            // 'PromptSelectMech' property
            //
            [JsonProperty("PromptSelectMech")]
            public string PromptSelectMech
            {
                // This is the fallback text MenuText returns for any Name outside its switch,
                // provided it is not null or empty.
                get; set;
            }

            //
            // 'PromptMechChosen' property
            //
            [JsonProperty("PromptMechChosen")]
            public string PromptMechChosen
            {
                // Serialized, deserialized and printed by ToString, but MenuText does not read it.
                get; set;
            }

            //
            // 'UiPrompt' property
            //
            [JsonProperty("UiPrompt")]
            public string UiPrompt
            {
                // Written and read as the last of the eleven strings in the binary form.
                get; set;
            }


            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Writes eleven strings in declaration order, MechanismId through UiPrompt, and
                // Deserialize reads eleven strings in the same order. Because all of them share
                // one type, swapping two writes would raise no error; the two values would simply
                // come back exchanged.
                simpleBinaryWriter.Write(MechanismId);
                simpleBinaryWriter.Write(Name);
                simpleBinaryWriter.Write(FullName);
                simpleBinaryWriter.Write(AnswerType);
                simpleBinaryWriter.Write(Question);
                simpleBinaryWriter.Write(PartialAddress);
                simpleBinaryWriter.Write(PartialDeviceAddress);
                simpleBinaryWriter.Write(PartialPhoneNumber);
                simpleBinaryWriter.Write(PromptSelectMech);
                simpleBinaryWriter.Write(PromptMechChosen);
                simpleBinaryWriter.Write(UiPrompt);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Assigns each property from the next string in the stream. The order here is the
                // contract with Serialize, and the reads must stay in step with its writes rather
                // than with where the properties are declared.
                MechanismId = simpleBinaryReader.ReadString();
                Name = simpleBinaryReader.ReadString();
                FullName = simpleBinaryReader.ReadString();
                AnswerType = simpleBinaryReader.ReadString();
                Question = simpleBinaryReader.ReadString();
                PartialAddress = simpleBinaryReader.ReadString();
                PartialDeviceAddress = simpleBinaryReader.ReadString();
                PartialPhoneNumber = simpleBinaryReader.ReadString();
                PromptSelectMech = simpleBinaryReader.ReadString();
                PromptMechChosen = simpleBinaryReader.ReadString();
                UiPrompt = simpleBinaryReader.ReadString();
            }
            //
            // Property to provide the appropriate menu text 
            // for mechanisms where it is available.
            //
            public string MenuText
            {
                // Computed afresh on every read from Name and the partial address fields. Nothing
                // is stored, and since this property has only a getter it is not part of the
                // binary form.
                get
                {
                    // A switch on a string compares with ordinal, case-sensitive equality, so
                    // "sms" or "Sms" falls through to the default branch. A null Name matches no
                    // case and also reaches the default.
                    switch (Name)
                    {
                        // Name "UP" gives the fixed text "Password" with no address detail
                        // appended.
                        case USER_NANME_PASSWORD:
                            return "Password";
                        case PHONE_FACTOR:
                            // For Name "PF" with PartialPhoneNumber "XXX-1234", this yields "Phone
                            // Call... ", the escaped character, a dash, then XXX-1234.
                            return SafeFormat.Format("Phone Call... \U0001F4DE-{0}", PartialPhoneNumber);
                        case SMS:
                            // The SMS case formats PartialDeviceAddress, not PartialPhoneNumber,
                            // after the same escaped character and dash.
                            return SafeFormat.Format("SMS... \U0001F4DE-{0}", PartialDeviceAddress);
                        case EMAIL:
                            // An @ is placed directly before PartialAddress, so the address part
                            // is expected without one of its own.
                            return SafeFormat.Format("Email... @{0}", PartialAddress);
                        case SECURITY_QUESTION:
                            return "Security Question";
                        default:
                            {
                                // Any other name, or a null one, uses PromptSelectMech when it
                                // holds text; otherwise String.Empty is returned, so this branch
                                // never yields null, and an empty result means no menu text is
                                // available.
                                if (!String.IsNullOrEmpty(PromptSelectMech))
                                {
                                    return PromptSelectMech;
                                }
                                return String.Empty;
                            }
                    }
                }
            }

            //
            // Convert ChallengeMechanism to a string
            //
            // Returns ChallengeMechanism as a string
            //
            public override string ToString()
            {
                // Ten string fields of the mechanism are each passed through NoneIfNullOrEmpty, so
                // a missing value appears as that helper renders it rather than as bare empty
                // quotes.
                return SafeFormat.Format("(MechanismId='{0}', Name='{1}', FullName='{2}', AnswerType='{3}', Question='{4}', PartialAddress='{5}', PartialDeviceAddress='{6}', PartialPhoneNumber='{7}', PromptSelectMech='{8}', PromptMechChosen='{9}')",
                                                      // The MechanismId property
                                                      Utilities.NoneIfNullOrEmpty(MechanismId),
                                                      // The Name property
                                                      Utilities.NoneIfNullOrEmpty(Name), 
                                                      // The FullName property
                                                      Utilities.NoneIfNullOrEmpty(FullName), 
                                                      // The AnswerType property
                                                      Utilities.NoneIfNullOrEmpty(AnswerType), 
                                                      // The Question property
                                                      Utilities.NoneIfNullOrEmpty(Question), 
                                                      // The PartialAddress property
                                                      Utilities.NoneIfNullOrEmpty(PartialAddress),
                                                      // The PartialDeviceAddress property
                                                      Utilities.NoneIfNullOrEmpty(PartialDeviceAddress), 
                                                      // The PartialPhoneNumber property
                                                      Utilities.NoneIfNullOrEmpty(PartialPhoneNumber), 
                                                      // The PromptSelectMech property
                                                      Utilities.NoneIfNullOrEmpty(PromptSelectMech), 
                                                      // The PromptMechChosen property
                                                      Utilities.NoneIfNullOrEmpty(PromptMechChosen));
            }

        }

        //
        // This class is used to hold information about the nested 'ClientHints' field
        // of a /Security/StartAuthentication HTTP response
        //
        public class ClientHints : Serializable
        {
            //
            // 'AllowForgotPassword' property
            //
            [JsonProperty("AllowForgotPassword")]
            public bool AllowForgotPassword { get; set; }

            //
            // 'AllowPersist' property
            //
            [JsonProperty("AllowPersist")]
            public bool AllowPersist { get; set; }

            //
            // 'PersistDefault' property
            //
            [JsonProperty("PersistDefault")]
            public bool PersistDefault { get; set; }

            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Writes three bools in a fixed order, and Deserialize reads three with ReadBool
                // in the same order. Since all share one type, reordering the writes without the
                // reads would silently swap their meanings.
                simpleBinaryWriter.Write(AllowForgotPassword);
                simpleBinaryWriter.Write(AllowPersist);
                simpleBinaryWriter.Write(PersistDefault);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Restores the three flags in the order written; each is overwritten, so nothing
                // from a previous state survives.
                AllowForgotPassword = simpleBinaryReader.ReadBool();
                AllowPersist = simpleBinaryReader.ReadBool();
                PersistDefault = simpleBinaryReader.ReadBool();
            }
            //
            // Convert ClientHints to a string
            //
            // Returns ClientHints as a string
            //
            public override string ToString()
            {
                // All three members are bools with no null case, so they are printed directly
                // without NoneIfNullOrEmpty. A ClientHints object whose JSON lacks a key leaves
                // that flag at false.
                return SafeFormat.Format("(AllowForgotPassword={0}, AllowPersist={1}, PersistDefault={2})",
                                                      // The AllowForgotPassword property
                                                      AllowForgotPassword, 
                                                        // The AllowPersist property
                                                      AllowPersist,
                                                        // The PersistDefault property
                                                      PersistDefault);
            }
        }

        #endregion

        #region Advance Authentication Responses

        //
        // This class is used to hold information about /Security/AdvanceAuthentication
        // HTTP responses
        //
        public class AuthenticationResponse : Response
        {
            //
            // Checks if the 'Session/AdvanceAuthentication' request was successful.
            //
            [JsonProperty("success")]
            public bool Success { get; set; }
            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public AuthenticationResult Result { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }

            //
            // 'MessageID' property
            //
            [JsonProperty("MessageID")]
            public string MessageId { get; set; }

            //
            // 'Exception' property
            //
            [JsonProperty("Exception")]
            public string Exception { get; set; }

            //
            // 'ErrorID' property
            //
            [JsonProperty("ErrorID")]
            public string ErrorId { get; set; }

            //
            // 'ErrorCode' property
            //
            [JsonProperty("ErrorCode")]
            public string ErrorCode { get; set; }

            //
            // 'InnerExceptions' property
            //
            [JsonProperty("InnerExceptions")]
            public string InnerExceptions { get; set; }
            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Uses the same eight-value layout as CallResponse and ChallengeResponse, with
                // AuthenticationResult in the second position.
                simpleBinaryWriter.Write(Success);
                simpleBinaryWriter.Write(Result);
                simpleBinaryWriter.Write(Message);
                simpleBinaryWriter.Write(MessageId);
                simpleBinaryWriter.Write(Exception);
                simpleBinaryWriter.Write(ErrorId);
                simpleBinaryWriter.Write(ErrorCode);
                simpleBinaryWriter.Write(InnerExceptions);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Rebuilds all eight members in write order, so the positions must match Serialize
                // one for one.
                Success = simpleBinaryReader.ReadBool();
                // AuthenticationResult.Deserialize consumes its nineteen values inside this call
                // before Message is read.
                Result = simpleBinaryReader.Read<AuthenticationResult>();
                Message = simpleBinaryReader.ReadString();
                MessageId = simpleBinaryReader.ReadString();
                Exception = simpleBinaryReader.ReadString();
                ErrorId = simpleBinaryReader.ReadString();
                ErrorCode = simpleBinaryReader.ReadString();
                InnerExceptions = simpleBinaryReader.ReadString();
            }
            //
            // Convert AuthenticationResponse to a string
            //
            // Returns AuthenticationResponse as a string
            //
            public override string ToString()
            {
                return SafeFormat.Format("(Success={0}, Result={1}, Message='{2}', MessageID='{3}', Exception='{4}', ErrorID='{5}', ErrorCode='{6}', InnerExceptions='{7}')",
                                                      // Success
                                                      Success,
                                                      // The 'result' property
                                                      Result == null ? "<none>" : Result.ToString(),
                                                      // The 'Message' data
                                                      Utilities.NoneIfNullOrEmpty(Message),
                                                      // The 'MessageID' data
                                                      Utilities.NoneIfNullOrEmpty(MessageId),
                                                      // The 'exception' data
                                                      Utilities.NoneIfNullOrEmpty(Exception),
                                                      // The 'ErrorID' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorId),
                                                      // The 'ErrorCode' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorCode),
                                                      // The 'InnerExceptions' data
                                                      Utilities.NoneIfNullOrEmpty(InnerExceptions));
            }
        }

        //
        // This class is used to hold information about the nested 'result' field
        // of a /Security/AdvanceAuthentication HTTP response
        //
        public class AuthenticationResult : Serializable
        {
            /// <summary>
            /// Four string constants declared on the result type. Nothing inside
            /// AuthenticationResult compares any of its fields with them, and as const values they
            /// are compiled into any code that uses them.
            /// </summary>
            public const string LOGIN_SUCCESS = "LoginSuccess";
            public const string OOB_PENDING = "OobPending";
            public const string START_NEXT_CHALLENGE = "StartNextChallenge";
            public const string NEW_PACKAGE = "NewPackage";
            //
            // 'Challenges' property
            //
            [JsonProperty("Challenges")]
            public List<Challenges> Challenges { get; set; }

            //
            // 'ClientHints' property
            //
            [JsonProperty("ClientHints")]
            public ClientHints ClientHints { get; set; }

            //
            // 'SessionId' property
            //
            [JsonProperty("SessionId")]
            public string SessionId { get; set; }

            //
            // 'TenantId' property
            //
            [JsonProperty("TenantId")]
            public string TenantId { get; set; }

            //
            // 'Version' property
            [JsonProperty("Version")]
            public string Version { get; set; }

            //
            // 'Auth' property
            //
            [JsonProperty("Auth")]
            public string Auth { get; set; }

            //
            // 'AuthLevel' property
            //
            [JsonProperty("AuthLevel")]
            public string AuthLevel { get; set; }

            //
            // 'CustomerId' property
            //
            [JsonProperty("CustomerID")]
            public string CustomerId { get; set; }

            //
            // 'DisplayName' property
            //
            [JsonProperty("DisplayName")]
            public string DisplayName { get; set; }

            //
            // 'EmailAddress' property
            //
            [JsonProperty("EmailAddress")]
            public string EmailAddress { get; set; }

            //
            // 'PoolFqdn' property
            //
            [JsonProperty("PoolFqdn")]
            public string PoolFqdn { get; set; }

            //
            // 'SourceDsType' property
            //
            [JsonProperty("SourceDsType")]
            public string SourceDsType { get; set; }

            //
            // 'Summary' property
            //
            [JsonProperty("Summary")]
            public string Summary { get; set; }

            //
            // 'SystemId' property
            //
            [JsonProperty("SystemId")]
            public string SystemId { get; set; }

            //
            // 'User' property
            //
            [JsonProperty("User")]
            public string User { get; set; }

            //
            // 'UserDirectory' property
            //
            [JsonProperty("UserDirectory")]
            public string UserDirectory { get; set; }

            //
            // 'UserId' property
            //
            [JsonProperty("UserId")]
            public string UserId { get; set; }

            //
            // 'ClientMessageType' property
            //
            [JsonProperty("ClientMessageType")]
            public string ClientMessageType { get; set; }

            //
            // 'ClientMessage' property
            //
            [JsonProperty("ClientMessage")]
            public string ClientMessage { get; set; }

            //
            // Serialize method
            //
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Writes nineteen values in property declaration order: the challenge list with
                // WriteList, the ClientHints object, then seventeen strings from SessionId to
                // ClientMessage. Deserialize must read them in exactly this sequence.
                simpleBinaryWriter.WriteList(Challenges);
                simpleBinaryWriter.Write(ClientHints);
                simpleBinaryWriter.Write(SessionId);
                simpleBinaryWriter.Write(TenantId);
                simpleBinaryWriter.Write(Version);
                simpleBinaryWriter.Write(Auth);
                simpleBinaryWriter.Write(AuthLevel);
                simpleBinaryWriter.Write(CustomerId);
                simpleBinaryWriter.Write(DisplayName);
                simpleBinaryWriter.Write(EmailAddress);
                simpleBinaryWriter.Write(PoolFqdn);
                simpleBinaryWriter.Write(SourceDsType);
                simpleBinaryWriter.Write(Summary);
                simpleBinaryWriter.Write(SystemId);
                simpleBinaryWriter.Write(User);
                simpleBinaryWriter.Write(UserDirectory);
                simpleBinaryWriter.Write(UserId);
                simpleBinaryWriter.Write(ClientMessageType);
                simpleBinaryWriter.Write(ClientMessage);
            }

            //
            // Deserialize method
            //
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Reads back in the same nineteen steps. Because seventeen consecutive values are
                // strings, a missing or extra ReadString would not be caught by type; it would
                // shift, for example, User into UserDirectory and everything after it.
                Challenges = simpleBinaryReader.ReadList<Challenges>();
                ClientHints = simpleBinaryReader.Read<ClientHints>();
                SessionId = simpleBinaryReader.ReadString();
                TenantId = simpleBinaryReader.ReadString();
                Version = simpleBinaryReader.ReadString();
                Auth = simpleBinaryReader.ReadString();
                AuthLevel = simpleBinaryReader.ReadString();
                CustomerId = simpleBinaryReader.ReadString();
                DisplayName = simpleBinaryReader.ReadString();
                EmailAddress = simpleBinaryReader.ReadString();
                PoolFqdn = simpleBinaryReader.ReadString();
                SourceDsType = simpleBinaryReader.ReadString();
                Summary = simpleBinaryReader.ReadString();
                SystemId = simpleBinaryReader.ReadString();
                User = simpleBinaryReader.ReadString();
                UserDirectory = simpleBinaryReader.ReadString();
                UserId = simpleBinaryReader.ReadString();
                ClientMessageType = simpleBinaryReader.ReadString();
                ClientMessage = simpleBinaryReader.ReadString();
            }
            //
            // Convert AuthenticationResult to a string
            //
            // Returns AuthenticationResult as a string
            //
            public override string ToString()
            {
                // With nineteen placeholders, {0} to {18}, each argument's position must match its
                // label, so adding a field means adding a placeholder and an argument in the same
                // slot. CustomerId is labelled CustomerID here, matching its JSON key.
                return SafeFormat.Format("(Challenges={0}, ClientHints={1}, SessionId='{2}', TenantId='{3}', Version='{4}', Auth='{5}', AuthLevel='{6}', CustomerID='{7}', DisplayName='{8}', EmailAddress='{9}', PoolFqdn='{10}', SourceDsType='{11}', Summary='{12}', SystemId='{13}', User='{14}', UserDirectory='{15}', UserId='{16}', ClientMessageType='{17}', ClientMessage='{18}')",
                                                      // The 'Challenges' property
                                                      Challenges == null ? "<none>" : Challenges.ListToString(),
                                                      // The 'ClientHints' property
                                                      ClientHints == null ? "<none>" : ClientHints.ToString(),
                                                      // The 'SessionId' property
                                                      Utilities.NoneIfNullOrEmpty(SessionId),
                                                      // The 'TenantId' property
                                                      Utilities.NoneIfNullOrEmpty(TenantId),
                                                      // The 'Version' property
                                                      Utilities.NoneIfNullOrEmpty(Version),
                                                      // The 'Auth' property
                                                      Utilities.NoneIfNullOrEmpty(Auth),
                                                      // The 'AuthLevel' property
                                                      Utilities.NoneIfNullOrEmpty(AuthLevel),
                                                      // The 'CustomerId' property
                                                      Utilities.NoneIfNullOrEmpty(CustomerId),
                                                      // The 'DisplayName' property
                                                      Utilities.NoneIfNullOrEmpty(DisplayName),
                                                      // The 'EmailAddress' property
                                                      Utilities.NoneIfNullOrEmpty(EmailAddress),
                                                      // The 'PoolFqdn' property
                                                      Utilities.NoneIfNullOrEmpty(PoolFqdn),
                                                      // The 'SourceDsType' property
                                                      Utilities.NoneIfNullOrEmpty(SourceDsType),
                                                      // The 'Summary' property
                                                      Utilities.NoneIfNullOrEmpty(Summary),
                                                      // The 'SystemId' property
                                                      Utilities.NoneIfNullOrEmpty(SystemId),
                                                      // The 'User' property
                                                      Utilities.NoneIfNullOrEmpty(User),
                                                      // The 'UserDirectory' property
                                                      Utilities.NoneIfNullOrEmpty(UserDirectory),
                                                      // The 'UserID' property
                                                      Utilities.NoneIfNullOrEmpty(UserId),
                                                      // The 'ClientMessageType' property
                                                      Utilities.NoneIfNullOrEmpty(ClientMessageType),
                                                      // The 'ClientMessage' property
                                                      Utilities.NoneIfNullOrEmpty(ClientMessage));
            }

        }
        #endregion

        #region Query Responses

        //
        // This class is used to hold information about a Query Response
        //
        public class QueryResponse
        {
            //
            // 'success' property
            //
            [JsonProperty("success")]
            public bool Success { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }

            //
            // 'MessageID' property
            //
            [JsonProperty("MessageID")]
            public string MessageId { get; set; }

            //
            // 'ErrorID' property
            //
            [JsonProperty("ErrorID")]
            public string ErrorId { get; set; }

            //
            // 'ErrorCode' property
            //
            [JsonProperty("ErrorCode")]
            public string ErrorCode { get; set; }

            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public TableResultSet Table { get; set; }

            //
            // ToString override
            //
            public override string ToString()
            {
                // Table holds the JSON "Result" value, a TableResultSet, and prints through its
                // ToString, which lists every column description and every row, so the text grows
                // with the size of the result set. QueryResponse declares no Exception or
                // InnerExceptions member, and Json.NET by default ignores reply keys that have no
                // matching member.
                return SafeFormat.Format("(Success={0}, Message='{1}', MessageId='{2}', ErrorId='{3}', ErrorCode='{4}', Table='{5}')",
                                                      // The 'success' the data
                                                      Success,
                                                      // The 'Message' data
                                                      Utilities.NoneIfNullOrEmpty(Message),
                                                      // The 'MessageID' data
                                                      Utilities.NoneIfNullOrEmpty(MessageId),
                                                      // The 'ErrorID' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorId),
                                                      // The 'ErrorCode' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorCode),
                                                      // The 'Result' data, an instance of TableResultSet
                                                      Table == null ? "<none>" : Table.ToString());
            }

            //
            // This is class is used to hold information about the fields being queried.
            //
            public class ColumnDescription
            {
                //
                // 'Name' property
                //
                [JsonProperty("Name")]
                public string Name { get; set; }

                //
                // 'IsHidden' property
                //
                [JsonProperty("IsHidden")]
                public bool IsHidden { get; set; }

                //
                // 'Description' property
                [JsonProperty("Description")]
                public string Description { get; set; }

                //
                // ToString override
                //
                public override string ToString()
                {
                    // Name and Description go through NoneIfNullOrEmpty, while the bool IsHidden
                    // is placed directly inside quotes, unlike the unquoted Success flags
                    // elsewhere.
                    return SafeFormat.Format("(Name='{0}', IsHidden='{1}', Description='{2}')",
                                                          // The 'Name' data
                                                          Utilities.NoneIfNullOrEmpty(Name),
                                                          // The 'IsHidden' data
                                                          IsHidden,
                                                          // The 'Description' data
                                                          Utilities.NoneIfNullOrEmpty(Description));
                }
            }

            //
            // This class holds the information about the entity being queried
            //
            public class Entity
            {

                //
                // 'Type' property
                //
                [JsonProperty("Type")]
                public string Type { get; set; }

                //
                // 'Key' property
                //
                [JsonProperty("Key")]
                public string Key { get; set; }

                //
                // 'IsForeignKey' property
                [JsonProperty("IsForeignKey")]
                public bool IsForeignKey { get; set; }

                //
                // ToString Override
                //
                public override string ToString()
                {
                    // Type and Key are strings rendered by NoneIfNullOrEmpty; IsForeignKey is a
                    // bool printed inside quotes, like IsHidden.
                    return SafeFormat.Format("(Type='{0}', Key='{1}', IsForeignKey='{2}')",
                                                          // The 'Type' value
                                                          Utilities.NoneIfNullOrEmpty(Type),
                                                          // The 'Key' value
                                                          Utilities.NoneIfNullOrEmpty(Key),
                                                          // The 'IsForeignKey' value
                                                          IsForeignKey);
                }
            }

            //
            // This class holds the actual query results. 
            //
            public class QueryResult
            {
                //
                // 'Entities' property
                //
                [JsonProperty("Entities")]
                public List<RestResponses.QueryResponse.Entity> Entities { get; set; }

                //
                // The value of the Query Result
                //
                [JsonProperty("Row")]
                public Dictionary<string, object> Values { get; set; }

                //
                // ToString Override
                //
                public override string ToString()
                {
                    // Entities is checked with Utilities.IsNullOrEmpty, while Values gets only a
                    // null test. A non-null dictionary is turned into a list of key/value pairs
                    // with ToList, and each pair prints in KeyValuePair's [key, value] form. Row
                    // values are whatever Json.NET produces for type object: long, double, bool or
                    // string for scalars (date-like strings may arrive as DateTime under its
                    // default date parsing) and a JToken for nested data.
                    return SafeFormat.Format("(Entities='{0}', Row='{1}')",
                                                          // The 'Entities' property
                                                          Utilities.IsNullOrEmpty<RestResponses.QueryResponse.Entity>(Entities) ? "<none>" : Entities.ListToString(),
                                                          // The 'Row' property
                                                          Values == null ? "<none>" : Values.ToList().ListToString());
                }
            }

            //
            // This class holds the result returned from a Query
            //
            public class TableResultSet
            {
                //
                // 'IsAggregate' property
                //
                [JsonProperty("IsAggregate")]
                public bool IsAggregate { get; set; }

                //
                // 'ReturnID' property
                //
                [JsonProperty("ReturnID")]
                public string ReturnId { get; set; }

                //
                // 'Count' property
                //
                [JsonProperty("Count")]
                public int ColumnCount { get; set; }

                //
                // 'FullCount' property
                //
                [JsonProperty("FullCount")]
                public int QueryResultCount { get; set; }

                //
                // 'Columns' property
                //
                [JsonProperty("Columns")]
                public List<ColumnDescription> ColumnDescriptions { get; set; }

                //
                // 'Results' property
                //
                [JsonProperty("Results")]
                public List<QueryResult> QueryResult { get; set; }

                //
                // ToString Override
                //
                public override string ToString()
                {
                    return SafeFormat.Format("(IsAggregate={0}, ReturnId='{1}', ColumnCount='{2}', QueryResultCount='{3}', ColumnDescriptions='{4}', QueryResult='{5}')",
                                                          // The 'IsAggregate' data
                                                          IsAggregate,
                                                          // The 'ReturnId' data
                                                          Utilities.NoneIfNullOrEmpty(ReturnId),
                                                          // The 'Count' data
                                                          ColumnCount,
                                                          // The 'FullCount' data
                                                          QueryResultCount,
                                                          // The 'ColumnDescriptions' data
                                                          Utilities.IsNullOrEmpty(ColumnDescriptions) ? "<none>" : ColumnDescriptions.ListToString(),
                                                          // The 'QueryResult' data
                                                          Utilities.IsNullOrEmpty(QueryResult) ? "<none>" : QueryResult.ListToString());
                }
            }
        }

        #endregion

        #region Issue Cert Responses

        //
        // This class is used to hold information about a Server Certificate Response
        //
        public class SignedServerCertResponse
        {
            //
            // 'success' property
            //
            [JsonProperty("success")]
            public bool Success { get; set; }

            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public string Result { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }

            //
            // 'MessageID' property
            //
            [JsonProperty("MessageID")]
            public string MessageId { get; set; }

            //
            // 'Exception' property
            //
            [JsonProperty("Exception")]
            public string Exception { get; set; }

            //
            // 'ErrorID' property
            //
            [JsonProperty("ErrorID")]
            public string ErrorId { get; set; }

            //
            // 'ErrorCode' property
            //
            [JsonProperty("ErrorCode")]
            public string ErrorCode { get; set; }

            //
            // 'InnerExceptions' property
            //
            [JsonProperty("InnerExceptions")]
            public string InnerExceptions { get; set; }


            //
            // ToString override
            //
            public override string ToString()
            {
                // Follows the same eight-part layout as the other message-carrying summaries, but
                // Result is a plain string, not a nested object, so it goes through
                // NoneIfNullOrEmpty with no null test of its own. This class does not derive from
                // Serializable and has no binary form.
                return SafeFormat.Format("(Success={0}, Result={1}, Message='{2}', MessageID='{3}', Exception='{4}', ErrorID='{5}', ErrorCode='{6}', InnerExceptions='{7}')",
                                                      // The 'success' the data
                                                      Success,
                                                      // The 'Result' data
                                                      Utilities.NoneIfNullOrEmpty(Result),
                                                      // The 'Message' data
                                                      Utilities.NoneIfNullOrEmpty(Message),
                                                      // The 'MessageID' data
                                                      Utilities.NoneIfNullOrEmpty(MessageId),
                                                      // The 'exception' data
                                                      Utilities.NoneIfNullOrEmpty(Exception),
                                                      // The 'ErrorID' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorId),
                                                      // The 'ErrorCode' data
                                                      Utilities.NoneIfNullOrEmpty(ErrorCode),
                                                      // The 'InnerExceptions' data
                                                      Utilities.NoneIfNullOrEmpty(InnerExceptions));
            }
        }

        #endregion
        #region DashA Responses
        // This class is used to hold information about /ManagedAccounts/Checkin
        // HTTP responses
        //
        public class CheckinPasswordResponse
        {
            //
            // 'Success' property
            //
            [JsonProperty("Success")]
            public bool Success { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }
        }

        // This class is used to hold information about /ManagedAccounts/Checkout
        // HTTP responses
        //
        public class CheckoutPasswordResponse
        {
            //
            // 'Success' property
            //
            [JsonProperty("Success")]
            public bool Success { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }

            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public CheckoutPasswordResult Result { get; set; }
        }

        // This class is used to hold information about a CheckoutPass Response 'Result' value
        //
        public class CheckoutPasswordResult
        {
            //
            // 'COID' property
            //
            [JsonProperty("COID")]
            public string COID;
            //
            // 'Password' property
            //
            [JsonProperty("Password")]
            public string Password;


        }

        // This class is used to hold information about /ManagedAccount/MyAccountsWithCheckout
        // HTTP responses
        //
        public class GetMyDashAAccountsWithCheckoutResponse
        {
            //
            // 'success' property
            //
            [JsonProperty("success")]
            public bool Success { get; set; }

            //
            // 'Message' property
            //
            [JsonProperty("Message")]
            public string Message { get; set; }

            //
            // 'Result' property
            //
            [JsonProperty("Result")]
            public DashAAccountResult[] Result { get; set; }
        }

        // This class is used to hold information about a GetMyDashAAccountsWithCheckout
        // HTTP/JSON response 'Result' value
        //
        public class DashAAccountResult
        {
            //
            // 'AccountID' property
            //
            [JsonProperty("AccountID")]
            public string AccountID;
            //
            // 'Name' property
            //
            [JsonProperty("Name")]
            public string Name;

            //
            // 'SamAccountName' property
            //
            [JsonProperty("SamAccountName")]
            public string SamAccountName;
            //
            // 'UserPrincipalName' property
            //
            [JsonProperty("UserPrincipalName")]
            public string UserPrincipalName;

            //
            // 'DomainName' property
            //
            [JsonProperty("DomainName")]
            public string DomainName;



        }

        #endregion

    }
}
