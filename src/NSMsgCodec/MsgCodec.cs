/*
 * Builds and parses a caret-delimited text protocol in which each message starts "V4.0^KIND^SET or
 * GET^TYPE^instance" and may carry further fields, all sent as UTF-8. The static builders produce
 * the bytes a client sends, and SignalEvent produces the service's unsolicited event;
 * ConvertToASCII and ConvertToUnicode convert between strings and UTF-8. ClientCommand.Parser is
 * the service side: it splits a client command, calls the matching IClientCommandParser method and
 * builds a CLIENT_RESPONSE that echoes the header and adds value and status fields.
 * ServiceCommand.Parser is the client side: it passes SERVICE_COMMAND events and CLIENT_RESPONSE
 * replies to an IServiceCommandParser. Binary payloads follow a "^^" marker, outside the text
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NSMsgCodec
{
    /// <summary>
    /// Holds only static members and two nested parser classes; it keeps no state.
    /// </summary>
    public class MsgCodec
    {
        /// <summary>
        /// These two form the "V4.0" version field; both parsers reject a message whose first field
        /// differs.
        /// </summary>
        private const String MC_MAJOR_VERSION = "4";     //! Major version of the protocol.
        /// <summary>
        /// Any change here changes the version field every builder emits and both parsers require.
        /// </summary>
        private const String MC_MINOR_VERSION = "0";     //! Minor version of the protocol.
        /// <summary>
        /// 131072 bytes (128 KiB); RunNetwork allocates a receive buffer of this size on each pass
        /// and reads at most this much per message.
        /// </summary>
        public const int RX_BUFFER_SIZE = 131072;        //! Maximum receive buffer size for protocol

        //!=======================================================================
        //! Creates a message to set an event.
        //! @param[in] instance - The event instance to set: MsgEvent
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] SetEvent(int instance)
        {
            // For instance 3 this gives "V4.0^CLIENT_COMMAND^SET^EVENT^3".
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                                    + "^" + "CLIENT_COMMAND"
                                                    + "^" + "SET"
                                                    + "^" + "EVENT"
                                                    + "^" + instance.ToString());
        }

        //!=======================================================================
        //! Creates a message to set an integer.
        //! @param[in] instance - The event instance to set: MsgInteger
        //! @param[in] value - The integer to set
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] SetInteger(int instance, int value)
        {
            // For instance 2 and value 7 this gives "V4.0^CLIENT_COMMAND^SET^INTEGER^2^7"; the
            // parser reads the value from the sixth field.
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                                    + "^" + "CLIENT_COMMAND"
                                                    + "^" + "SET"
                                                    + "^" + "INTEGER"
                                                    + "^" + instance.ToString()
                                                    + "^" + value.ToString());
        }

        //!=======================================================================
        //! Creates a message to set an integer array.
        //! @param[in] instance - The event instance to set: MsgIntegerArray
        //! @param[in] value - The integer array to set
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] SetIntegerArray(int instance, int[] value)
        {
            // The element count comes before the elements so the parser can check it against the
            // number of fields; {4, 5} on instance 1 gives
            // "V4.0^CLIENT_COMMAND^SET^INTEGER_ARRAY^1^2^4^5".
            String str = "V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                    + "^" + "CLIENT_COMMAND"
                    + "^" + "SET"
                    + "^" + "INTEGER_ARRAY"
                    + "^" + instance.ToString() 
                    + "^" + value.Length.ToString();

            // An empty array emits only the count field, 0.
            foreach (int val in value)
                str = str + "^" + val.ToString();

            return ConvertToASCII(str);
        }

        //!=======================================================================
        //! Creates a message to set a string.
        //! @param[in] instance - The event instance to set: MsgString
        //! @param[in] value - The string to set
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] SetString(int instance, string value)
        {
            // The string is inserted without escaping, and the parser reads only the sixth field,
            // so a '^' or newline inside the value cuts off what the handler receives.
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                                    + "^" + "CLIENT_COMMAND"
                                                    + "^" + "SET"
                                                    + "^" + "STRING"
                                                    + "^" + instance.ToString()
                                                    + "^" + value);
        }

        //!=======================================================================
        //! Creates a message to set a string array.
        //! @param[in] instance - The event instance to set: MsgStringArray
        //! @param[in] value - The string array to set
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] SetStringArray(int instance, string[] value)
        {
            // Elements are also unescaped; an element containing '^' adds fields, and the parser
            // assigns elements by position.
            String str = "V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION + "^"
                    + "CLIENT_COMMAND" + "^"
                    + "SET" + "^"
                    + "STRING_ARRAY" + "^"
                    + instance.ToString() + "^"
                    + value.Length.ToString();

            // Each element gets its own field after the count.
            foreach (string val in value)
                str = str + "^" + val;

            return ConvertToASCII(str);
        }

        //!=======================================================================
        //! Creates a message to set a byte array.
        //! @param[in] instance - The event instance to set: MsgByteArray
        //! @param[in] value - The byte array to set
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] SetByteArray(int instance, Byte[] value)
        {
            // Construct the header.
            Byte[] header = ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                           + "^" + "CLIENT_COMMAND"
                                           + "^" + "SET"
                                           + "^" + "BYTE_ARRAY"
                                           + "^" + instance.ToString()
                                           + "^" + value.Length
                                           + "^" + "^");

            // Create the buffer.
            Byte[] buffer = new Byte[header.Length + value.Length];

            // The header ends with the length field followed by "^^", which is the marker
            // RunNetwork splits on; for 3 bytes on instance 1 the buffer is
            // "V4.0^CLIENT_COMMAND^SET^BYTE_ARRAY^1^3^^" followed by the 3 raw bytes.
            header.CopyTo(buffer, 0);
            // The raw bytes go right after the header, with no encoding.
            value.CopyTo(buffer, header.Length);

            // Returns the header and payload as one array, ready to send in a single write.
            return buffer;
        }

        //!=======================================================================
        //! Creates a message to get an integer.
        //! @param[in] instance - The instance to get: MsgInteger
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] GetInteger(int instance)
        {
            // A GET carries no value field; ClientCommand.Parser answers with the header, then the
            // value, then the status.
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                                    + "^" + "CLIENT_COMMAND"
                                                    + "^" + "GET"
                                                    + "^" + "INTEGER"
                                                    + "^" + instance.ToString());
        }

        //!=======================================================================
        //! Creates a message to get an integer array.
        //! @param[in] instance - The instance to get: MsgIntegerArray
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] GetIntegerArray(int instance)
        {
            // The reply lists the count, then each element, then the status.
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                      + "^" + "CLIENT_COMMAND"
                                      + "^" + "GET"
                                      + "^" + "INTEGER_ARRAY"
                                      + "^" + instance.ToString());
        }

        //!=======================================================================
        //! Creates a message to get a string.
        //! @param[in] instance - The instance to get: MsgString
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] GetString(int instance)
        {
            // The reply carries the string, then the status.
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                                    + "^" + "CLIENT_COMMAND"
                                                    + "^" + "GET"
                                                    + "^" + "STRING"
                                                    + "^" + instance.ToString());
        }

        //!=======================================================================
        //! Creates a message to get a string array.
        //! @param[in] instance - The instance to get: MsgStringArray
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] GetStringArray(int instance)
        {
            // The reply lists the count, then each string, then the status.
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                      + "^" + "CLIENT_COMMAND"
                                      + "^" + "GET"
                                      + "^" + "STRING_ARRAY"
                                      + "^" + instance.ToString());
        }

        //!=======================================================================
        //! Creates a message to get a byte array.
        //! @param[in] instance - The instance to get: MsgByteArray
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] GetByteArray(int instance)
        {
            // The reply is the header, length and status, ending in "^^", with the raw bytes sent
            // right after it.
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                  + "^" + "CLIENT_COMMAND"
                                  + "^" + "GET"
                                  + "^" + "BYTE_ARRAY"
                                  + "^" + instance.ToString());
        }

        //!=======================================================================
        //! Creates the message that signals an unsolicited event.
        //! @param[in] instance - The event instance to signal: MsgUnsolicitedEvent
        //! @return the byte array to transmit
        //!=======================================================================
        public static Byte[] SignalEvent(int instance)
        {
            // Uses SERVICE_COMMAND rather than CLIENT_COMMAND, so ServiceCommand.Parser routes it
            // to UnsolicitedEvent; RunNetwork sends it for OnComplete.
            return ConvertToASCII("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                      + "^" + "SERVICE_COMMAND"
                                      + "^" + "SET"
                                      + "^" + "EVENT"
                                      + "^" + instance.ToString());
        }

        //!=======================================================================
        //! Converts a string to UTF-8 bytes.
        //! @param[in] str - The string to convert
        //! @return the byte array of the converted string
        //!=======================================================================
        public static Byte[] ConvertToASCII(String str)
        {
            // The string is encoded to UTF-16 and then converted to UTF-8; ASCII characters take
            // one byte each and others take two to four, which counts towards the byte totals kept
            // by RunNetwork.
            Encoding utf8 = Encoding.UTF8;
            Encoding unicode = Encoding.Unicode;

            // UTF-16 bytes of the string, the input Encoding.Convert expects.
            Byte[] utf16 = unicode.GetBytes(str);
            // Converts those UTF-16 bytes into UTF-8.
            return Encoding.Convert(unicode, utf8, utf16);
        }

        //!=======================================================================
        //! Converts a UTF-8 byte array to a string.
        //! @param[in] bytes - The byte array to convert
        //! @param[in] length - The length of the byte array
        //! @return the string of the converted byte array
        //!=======================================================================
        public static string ConvertToUnicode(Byte[] bytes, int length)
        {
            // Decodes only the first length bytes, so text after a "^^" payload offset is
            // excluded.
            Encoding utf8 = Encoding.UTF8;

            // Sizing the array with GetCharCount makes it exactly as long as the decoded text;
            // bytes that are not valid UTF-8 decode to the replacement character rather than
            // throwing.
            char[] charArray = new char[utf8.GetCharCount(bytes, 0, length)];
            // Fills the sized array from the same byte range.
            utf8.GetChars(bytes, 0, length, charArray, 0);
            // Builds the result string from the filled array.
            return new string(charArray);
        }


        //!=======================================================================
        //! The Client Command class.
        //!=======================================================================
        public class ClientCommand
        {
            //!=======================================================================
            //! Parses a client command and returns a response message.
            //! @param[in] i - The handler to pass the parsed command to
            //! @param[in] msg - The message to parse
            //! @param[in] byteArray - The byte array that came with the message; on return, the byte array to send after the response, or null
            //! @return the response message to transmit
            //!=======================================================================
            public static String Parser(IClientCommandParser i, string msg, ref byte[] byteArray)
            {
                // Starts at 1, so a SET type that matches no branch reports status 1.
                int status = 1;
                // Reused for each TryParse result and count check.
                bool result = false;
                // Instance comes from the fifth field; value is the SET INTEGER argument or the
                // GET INTEGER result.
                int instance = 0, value = 0;
                // Default sent back when GetIntegerArray leaves the array alone: "2^0^0" followed
                // by the status.
                int[] valueArray = new int[2];
                // Loop index and element count for the array cases.
                int j = 0, intArraySize = 0;
                // Default sent back when GetString leaves it alone.
                string str = "";
                // Default sent back when GetStringArray leaves it alone: "2^^^" followed by the
                // status.
                string[] stringArray = new string[] { "", "" };
                // Built up field by field; the error branches replace it completely.
                string respMsg = "";

                // Parse the message.
                string[] p = msg.Split('^', '\n');

                // Check the protocol version and instance number.
                result = Int32.TryParse(p[4], out instance);
                // The message must have at least five fields, because p[4] is read before any
                // check. "V4.0^CLIENT_COMMAND^GET^INTEGER^2" splits into V4.0, CLIENT_COMMAND,
                // GET, INTEGER and 2, and a trailing newline adds one empty field.
                if ((result == true) && (p[0].Equals("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION)))
                {
                    // Cleared so the TryParse result for the instance does not carry into the
                    // branches below.
                    result = false;

                    // Check protocol command.
                    if (p[1].Equals("CLIENT_COMMAND"))
                    {
                        // Create the response
                        respMsg = "V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                     + "^" + "CLIENT_RESPONSE"
                                     + "^" + p[2]
                                     + "^" + p[3]
                                     + "^" + p[4]
                                     + "^";

                        // The response header echoes the direction, type and instance and ends
                        // with '^', so each branch only appends its own fields.
                        if (p[2].Equals("SET"))
                        {
                            // Each SET branch casts the instance to that type's enum before
                            // calling the handler.
                            if (p[3].Equals("EVENT"))
                            {
                                // The response is the header plus the handler's status.
                                status = i.SetEvent((MsgEvent)instance);
                                respMsg = respMsg + status.ToString();
                            }
                            else if (p[3].Equals("INTEGER"))
                            {
                                // If the sixth field is not an integer, the response stays the
                                // bare header with its trailing '^' and carries no status.
                                result = Int32.TryParse(p[5], out value);
    
                                // The handler runs only when the value parsed.
                                if (result == true)
                                {
                                    // The value goes to the handler as parsed.
                                    status = i.SetInteger((MsgInteger)instance, value);
                                    // The status follows the header.
                                    respMsg = respMsg + status.ToString();
                                }
                            }
                            else if (p[3].Equals("INTEGER_ARRAY"))
                            {
                                // The count must not exceed the fields after it: for
                                // "…^INTEGER_ARRAY^1^2^4^5" there are 8 fields, so counts up to 8
                                // - 6 = 2 pass. A failing count leaves the bare header without a
                                // status.
                                result = Int32.TryParse(p[5], out intArraySize)
                                         && (intArraySize >= 0)
                                         && (intArraySize <= p.Length - 6);

                                // Elements are read only when the count passed.
                                if (result == true)
                                {
                                    // Sized to the checked count.
                                    valueArray = new int[intArraySize];

                                    // Elements are read in field order, starting at the seventh
                                    // field.
                                    for (j = 0; j < intArraySize; j++)
                                    {
                                        // Parses each element from its field.
                                        result = Int32.TryParse(p[6 + j], out value);

                                        // A parsed element is stored in order.
                                        if (result == true)
                                        {
                                            valueArray[j] = value;
                                        }
                                        else
                                        {
                                            // On the first bad element the header is replaced, the
                                            // handler is skipped, and the default status 1 is
                                            // appended, giving "Invalid integer array 1".
                                            respMsg = "Invalid integer array ";
                                            break;
                                        }
                                    }

                                    // The handler runs only if every element parsed.
                                    if (result == true)
                                    {
                                        // The array passes to the handler in field order.
                                        status = i.SetIntegerArray((MsgIntegerArray)instance, valueArray);
                                    }

                                    // Appended in both cases: the handler's status on success, or
                                    // the default 1.
                                    respMsg = respMsg + status.ToString();
                                }
                            }
                            else if (p[3].Equals("STRING"))
                            {
                                // Only the sixth field is passed, so anything after a further '^'
                                // is not part of the string.
                                status = i.SetString((MsgString)instance, p[5]);
                                respMsg = respMsg + status.ToString();
                            }
                            else if (p[3].Equals("STRING_ARRAY"))
                            {
                                // Same count check as for integer arrays.
                                result = Int32.TryParse(p[5], out intArraySize)
                                         && (intArraySize >= 0)
                                         && (intArraySize <= p.Length - 6);

                                if (result == true)
                                {
                                    // Sized to the checked count.
                                    stringArray = new string[intArraySize];

                                    // Copies the fields in order.
                                    for (j = 0; j < intArraySize; j++)
                                    {
                                        stringArray[j] = p[6 + j];
                                    }
                                    
                                    // Strings need no parsing, so the handler always runs once the
                                    // count passes.
                                    status = i.SetStringArray((MsgStringArray)instance, stringArray);
                                    // The status follows the header.
                                    respMsg = respMsg + status.ToString();
                                }
                            }
                            else if (p[3].Equals("BYTE_ARRAY"))
                            {
                                // The payload split off after "^^" goes to the handler.
                                status = i.SetByteArray((MsgByteArray)instance, ref byteArray);
                                respMsg = respMsg + status.ToString();
                                // Cleared so RunNetwork does not send the received payload back
                                // after the response.
                                byteArray = null;
                            }
                            else
                            {
                                // Unknown SET type: header plus the default status 1.
                                respMsg = respMsg + status.ToString();
                            }
                        }
                        else if (p[2].Equals("GET"))
                        {
                            // Each GET branch appends the returned data ahead of the status.
                            if (p[3].Equals("INTEGER"))
                            {
                                // Response is header, value, status; a live count of 3 gives
                                // "V4.0^CLIENT_RESPONSE^GET^INTEGER^<instance>^3^0".
                                status = i.GetInteger((MsgInteger)instance, ref value);
                                // The value field comes first, then the status.
                                respMsg = respMsg + value.ToString() + "^" + status.ToString();
                            }
                            else if (p[3].Equals("INTEGER_ARRAY"))
                            {
                                // The handler may replace the array through ref.
                                status = i.GetIntegerArray((MsgIntegerArray)instance, ref valueArray);
                                // Count first, then each element followed by '^', then the status.
                                respMsg = respMsg + valueArray.Length.ToString() + "^";
                                foreach (int val in valueArray)
                                    respMsg = respMsg + val.ToString() + "^";
                                // The status is the last field.
                                respMsg = respMsg + status.ToString();
                            }
                            else if (p[3].Equals("STRING"))
                            {
                                // The handler may replace str through ref.
                                status = i.GetString((MsgString)instance, ref str);
                                // The string, then the status.
                                respMsg = respMsg + str + "^" + status.ToString();
                            }
                            else if (p[3].Equals("STRING_ARRAY"))
                            {
                                // The handler may replace the array through ref.
                                status = i.GetStringArray((MsgStringArray)instance, ref stringArray);
                                // Count first, then each string followed by '^', then the status.
                                respMsg = respMsg + stringArray.Length.ToString() + "^";
                                foreach (string val in stringArray)
                                    respMsg = respMsg + val + "^";
                                // The status is the last field.
                                respMsg = respMsg + status.ToString();
                            }
                            else if (p[3].Equals("BYTE_ARRAY"))
                            {
                                // Cleared first so a payload sent with the GET request is not
                                // returned unless the handler supplies one.
                                byteArray = null;
                                // The handler fills byteArray through ref.
                                status = i.GetByteArray((MsgByteArray)instance, ref byteArray);
                                
                                // No data: a length of 0 is announced.
                                if (byteArray == null)
                                {
                                    // Still ends with "^^", so a client can always find where a
                                    // payload would start.
                                    respMsg = respMsg + "0" + "^" + status.ToString() + "^" + "^";
                                }
                                else
                                {
                                    // A 512-byte result gives "…^512^0^^", and RunNetwork appends
                                    // the 512 bytes right after it.
                                    respMsg = respMsg + byteArray.Length.ToString() + "^" + status.ToString() + "^" + "^";
                                }
                            }
                            else
                            {
                                // This and the error texts below replace the whole response with
                                // plain text that has no version field.
                                respMsg = "Invalid protocol sub command " + p[3];
                            }
                        }
                        else
                        {
                            // Neither SET nor GET.
                            respMsg = "Invalid protocol get or set command " + p[2];
                        }
                    }
                    else
                    {
                        // The second field is not CLIENT_COMMAND.
                        respMsg = "Invalid protocol command " + p[1];
                    }
                }
                else
                {
                    // Also reached when the fifth field is not an integer, even if the version is
                    // right.
                    respMsg = "Invalid protocol version " + p[0];
                }

                // Returned as text; the caller encodes it and appends any byteArray.
                return respMsg;
            }
        }

        /// <summary>
        /// Client-side counterpart: it handles SERVICE_COMMAND events and CLIENT_RESPONSE replies
        /// for the commands built above.
        /// </summary>
        public class ServiceCommand
        {
            //!=======================================================================
            //! Parses a service command.
            //! @param[in] i - The handler to pass the parsed command to
            //! @param[in] msg - The message to parse
            //! @param[in] byteArray - The byte array that came with the message,
            //! for a GET BYTE_ARRAY response
            //! @return the response message to transmit
            //!=======================================================================
            public static String Parser(IServiceCommandParser i, string msg, byte[] byteArray)
            {
                // Starts at 1; it is overwritten by the handler's status or by the final status
                // check.
                int status = 1;
                // Reused for each TryParse result and count check.
                bool result = false;
                // Instance comes from the fifth field; value is the returned integer.
                int instance = 0, value = 0;
                // Replaced once a count is parsed.
                int[] valueArray = new int[2];
                // Loop index and element count for the array replies.
                int j = 0, intArraySize = 0;
                // Replaced once a count is parsed.
                string[] stringArray = new string[] { "", "" };
                // Built up field by field; the error branches replace it completely.
                string respMsg = "";

                // Parse the message.
                string[] p = msg.Split('^', '\n');

                // Check the protocol version and instance number.
                result = Int32.TryParse(p[4], out instance);
                // Same precondition as the client side: at least five fields, an integer fifth
                // field and the "V4.0" version.
                if ((result == true) && (p[0].Equals("V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION)))
                {
                    // Events are acknowledged with a SERVICE_RESPONSE header; a SERVICE_COMMAND
                    // type other than EVENT leaves just that header.
                    if (p[1].Equals("SERVICE_COMMAND"))
                    {
                        respMsg = "V" + MC_MAJOR_VERSION + "." + MC_MINOR_VERSION
                                     + "^" + "SERVICE_RESPONSE"
                                     + "^" + p[2]
                                     + "^" + p[3]
                                     + "^" + p[4]
                                     + "^";

                        if (p[3].Equals("EVENT"))
                        {
                            // The instance is cast to MsgUnsolicitedEvent; for OnComplete this is
                            // what SignalEvent sent.
                            status = i.UnsolicitedEvent((MsgUnsolicitedEvent)instance);
                            // The handler's status follows the header.
                            respMsg = respMsg + status.ToString();
                        }
                    }
                    else if (p[1].Equals("CLIENT_RESPONSE"))
                    {
                        // Check protocol command.
                        
                        if (p[2].Equals("SET"))
                        {
                            // Replies to SET commands need no decoding, so each known type falls
                            // through to the status check below.
                            if (p[3].Equals("EVENT"))
                            {
                            }
                            else if (p[3].Equals("INTEGER"))
                            {
                            }
                            else if (p[3].Equals("INTEGER_ARRAY"))
                            {
                            }
                            else if (p[3].Equals("STRING"))
                            {
                            }
                            else if (p[3].Equals("STRING_ARRAY"))
                            {
                            }
                            else if (p[3].Equals("BYTE_ARRAY"))
                            {
                            }
                            else
                            {
                                // An unknown SET type sets an error text.
                                respMsg = "Invalid protocol set sub command " + p[3];
                            }
                        }
                        else if (p[2].Equals("GET"))
                        {
                            // Parses the same fifth field again, with the same result as the check
                            // above.
                            result = Int32.TryParse(p[4], out instance);

                            // GET replies are decoded only when the instance parsed.
                            if (result == true)
                            {
                                // Each GET type decodes the fields ClientCommand.Parser wrote for
                                // it.
                                if (p[3].Equals("INTEGER"))
                                {
                                    // The value is the sixth field, ahead of the status.
                                    result = Int32.TryParse(p[5], out value);

                                    // The handler runs only when the value parsed.
                                    if (result == true)
                                    {
                                        // The instance is cast to MsgInteger before the handler
                                        // runs.
                                        status = i.ReturnedGetInteger((MsgInteger)instance, value);
                                        // The value, then the handler's status.
                                        respMsg = respMsg + value.ToString() + "^" + status.ToString();
                                    }
                                }
                                else if (p[3].Equals("INTEGER_ARRAY"))
                                {
                                    // Same bounds check as on the service side; the status field
                                    // at the end counts as one of the available fields.
                                    result = Int32.TryParse(p[5], out intArraySize)
                                             && (intArraySize >= 0)
                                             && (intArraySize <= p.Length - 6);

                                    // Elements are read only when the count passed.
                                    if (result == true)
                                    {
                                        // Sized to the checked count.
                                        valueArray = new int[intArraySize];

                                        // Elements are read in field order.
                                        for (j = 0; j < intArraySize; j++)
                                        {
                                            // Parses each element from its field.
                                            result = Int32.TryParse(p[6 + j], out value);

                                            // A parsed element is stored in order.
                                            if (result == true)
                                            {
                                                valueArray[j] = value;
                                            }
                                            else
                                            {
                                                // The first bad element replaces the text and stops
                                                // reading.
                                                respMsg = "Invalid integer array";
                                                break;
                                            }
                                        }

                                        // The handler runs only if every element parsed.
                                        if (result == true)
                                        {
                                            // The whole array goes to the handler.
                                            status = i.ReturnedGetIntegerArray((MsgIntegerArray)instance, valueArray);
                                        }

                                        // Summarises with the first element only: {7, 8} gives
                                        // "…^7...^" followed by the status, and an empty array
                                        // gives "...^" followed by the status.
                                        respMsg = respMsg + (intArraySize > 0 ? valueArray[0].ToString() : "") + "..." + "^" + status.ToString();
                                    }
                                }
                                else if (p[3].Equals("STRING"))
                                {
                                    // The returned string is the sixth field.
                                    status = i.ReturnedGetString((MsgString)instance, p[5]);
                                    // Echoes the string, then the status.
                                    respMsg = respMsg + p[5] + "^" + status.ToString();
                                }
                                else if (p[3].Equals("STRING_ARRAY"))
                                {
                                    // Same bounds check as for integer arrays.
                                    result = Int32.TryParse(p[5], out intArraySize)
                                             && (intArraySize >= 0)
                                             && (intArraySize <= p.Length - 6);

                                    // Strings are copied only when the count passed.
                                    if (result == true)
                                    {
                                        // Sized to the checked count.
                                        stringArray = new string[intArraySize];

                                        // Copies the fields in order.
                                        for (j = 0; j < intArraySize; j++)
                                        {
                                            stringArray[j] = p[6 + j];
                                        }

                                        // The whole array goes to the handler.
                                        status = i.ReturnedGetStringArray((MsgStringArray)instance, stringArray);
                                        // Summarises with the first string only.
                                        respMsg = respMsg + (intArraySize > 0 ? stringArray[0] : "") + "..." + "^" + status.ToString();
                                    }
                                }
                                else if (p[3].Equals("BYTE_ARRAY"))
                                {
                                    // byteArray is passed in by value, so it is whatever the
                                    // caller split off after the "^^" marker.
                                    status = i.ReturnedGetByteArray((MsgByteArray)instance, byteArray);
                                    // The handler's status follows the header.
                                    respMsg = respMsg + status.ToString();
                                }
                                else
                                {
                                    // An unknown GET type sets an error text.
                                    respMsg = "Invalid protocol get sub command " + p[3];
                                }
                            }
                        }
                        else
                        {
                            // Neither SET nor GET.
                            respMsg = "Invalid protocol get or set command " + p[2];
                        }

                        // The last field is taken as the reply's status; if it does not parse,
                        // status becomes 0. A nonzero status replaces respMsg, so a GET INTEGER
                        // reply on instance 2 ending "^5^1" becomes "The client response had an
                        // error code INTEGER21".
                        result = Int32.TryParse(p[p.Length - 1], out status);
                        if (status != 0)
                        {
                            respMsg = "The client response had an error code " + p[3] + p[4] + status.ToString();
                        }
                    }
                    else
                    {
                        // The second field is neither SERVICE_COMMAND nor CLIENT_RESPONSE.
                        respMsg = "Invalid protocol command " + p[1];
                    }
                }
                else
                {
                    // Also reached when the fifth field is not an integer.
                    respMsg = "Invalid protocol version " + p[0];
                }

                // Returned as text for the caller to log or display; this parser produces no
                // payload.
                return respMsg;
            }
        }
    }
}
