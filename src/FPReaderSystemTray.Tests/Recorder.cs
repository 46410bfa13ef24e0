/*
 * Its fields are public, so tests preload what a GET returns and afterwards read what a SET or a
 * returned GET handed in. The arrays start empty rather than null. Members the tests don't use
 * return 1, a failed status under the parser interfaces. Value holds whatever the last scalar call
 * brought: an int, a string or a byte array.
 */
using NSMsgCodec;

namespace FPReaderSystemTray.Tests
{
    // A handler on both sides of the codec that keeps what it is given and returns the arrays it holds.
    class Recorder : IClientCommandParser, IServiceCommandParser
    {
        /// <summary>
        /// Empty, not null, so a GET on a fresh Recorder answers with an empty array.
        /// </summary>
        public int[] Integers = new int[0];
        public string[] Strings = new string[0];
        public object Value;
        /// <summary>
        /// Stays null until an unsolicited event arrives.
        /// </summary>
        public MsgUnsolicitedEvent? Event;

        /// <summary>
        /// Status 1 marks the command as failed.
        /// </summary>
        public int SetEvent(MsgEvent instance) { return 1; }
        public int SetInteger(MsgInteger instance, int value) { Value = value; return 0; }
        public int SetIntegerArray(MsgIntegerArray instance, int[] value) { Integers = value; return 0; }
        public int SetString(MsgString instance, string str) { Value = str; return 0; }
        public int SetStringArray(MsgStringArray instance, string[] str) { Strings = str; return 0; }
        public int SetByteArray(MsgByteArray instance, ref byte[] byteArray) { return 1; }
        /// <summary>
        /// Fails without touching value.
        /// </summary>
        public int GetInteger(MsgInteger instance, ref int value) { return 1; }
        /// <summary>
        /// Hands out the held array itself, not a copy.
        /// </summary>
        public int GetIntegerArray(MsgIntegerArray instance, ref int[] value) { value = Integers; return 0; }
        public int GetString(MsgString instance, ref string str) { return 1; }
        public int GetStringArray(MsgStringArray instance, ref string[] str) { str = Strings; return 0; }
        public int GetByteArray(MsgByteArray instance, ref byte[] byteArray) { return 1; }

        /// <summary>
        /// Stored as received, so a test can compare it with a cast FingerprintReaderEvent.
        /// </summary>
        public int UnsolicitedEvent(MsgUnsolicitedEvent instance) { Event = instance; return 0; }
        public int ReturnedGetInteger(MsgInteger instance, int value) { Value = value; return 0; }
        public int ReturnedGetIntegerArray(MsgIntegerArray instance, int[] value) { Integers = value; return 0; }
        public int ReturnedGetString(MsgString instance, string str) { Value = str; return 0; }
        public int ReturnedGetStringArray(MsgStringArray instance, string[] str) { Strings = str; return 0; }
        public int ReturnedGetByteArray(MsgByteArray instance, byte[] byteArray) { Value = byteArray; return 0; }
    }
}
