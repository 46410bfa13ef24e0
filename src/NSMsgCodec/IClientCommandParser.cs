using System;

namespace NSMsgCodec
{
    //!=======================================================================
    //! The handler of the commands a client sends, called by MsgCodec.ClientCommand.Parser.
    //! Each member returns the status of the command: 0 on success, else an error.
    //!=======================================================================
    public interface IClientCommandParser
    {
        int SetEvent(MsgEvent instance);
        int SetInteger(MsgInteger instance, int value);
        int SetIntegerArray(MsgIntegerArray instance, int[] value);
        int SetString(MsgString instance, string str);
        int SetStringArray(MsgStringArray instance, string[] str);
        int SetByteArray(MsgByteArray instance, ref byte[] byteArray);
        int GetInteger(MsgInteger instance, ref int value);
        int GetIntegerArray(MsgIntegerArray instance, ref int[] value);
        int GetString(MsgString instance, ref string str);
        int GetStringArray(MsgStringArray instance, ref string[] str);
        int GetByteArray(MsgByteArray instance, ref byte[] byteArray);
    }
}
